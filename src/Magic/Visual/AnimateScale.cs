/*
 * Each time it is enabled it resets to fromScale. Each frame it then moves between fromScale and
 * toScale by the curve at the elapsed fraction of duration, and disables itself at the end.
 */
using UnityEngine;

namespace Magic.Visual
{
    // Scales its transform along a curve once enabled, then disables itself
    public class AnimateScale : MonoBehaviour
    {
        public Vector3 fromScale = Vector3.zero;
        public Vector3 toScale = Vector3.one;
        public float duration = 0.3f;
        public AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

        float timer;

        public void OnEnable()
        {
            timer = 0;
            transform.localScale = fromScale;
        }

        public void Update()
        {
            timer += Time.deltaTime;
            // With duration 0.3, 0.15 s gives t = 0.5. A zero or negative duration jumps straight
            // to t = 1.
            float t = duration > 0 ? Mathf.Clamp01(timer / duration) : 1;
            transform.localScale = fromScale + (toScale - fromScale) * curve.Evaluate(t);
            if (t >= 1)
            {
                enabled = false;
            }
        }
    }
}
