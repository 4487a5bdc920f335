using System.Collections;
using UnityEngine;

namespace Magic.Helpers
{
    // Small animation helpers: eased interpolation, animator parameter lookup, a force applied along a curve
    public static class MagicAnimation
    {
        public static Vector3 SmoothStep(Vector3 from, Vector3 to, float t)
        {
            return Vector3.Lerp(from, to, Mathf.SmoothStep(0f, 1f, t));
        }

        public static bool HasParameter(Animator animator, AnimatorControllerParameter[] parameters, int parameterHash)
        {
            if (!animator || parameters == null)
            {
                return false;
            }
            foreach (AnimatorControllerParameter parameter in parameters)
            {
                if (parameter.nameHash == parameterHash)
                {
                    return true;
                }
            }
            return false;
        }

        // The body's velocity follows the force scaled by the curve over the duration
        public static IEnumerator ApplyForce(Rigidbody2D body, Vector2 force, float duration, AnimationCurve curve)
        {
            for (float t = 0f; t < duration && body; t += Time.fixedDeltaTime)
            {
                body.velocity = force * curve.Evaluate(t / duration);
                yield return new WaitForFixedUpdate();
            }
        }
    }
}
