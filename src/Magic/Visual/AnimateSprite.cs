/*
 * Cycles the SpriteRenderer through its frames by elapsed time, looping. It goes back to the first
 * frame whenever it is disabled, and restarts its timer whenever it is enabled.
 */
using System;
using UnityEngine;

namespace Magic.Visual
{
    // Plays its frames on the SpriteRenderer, one every frameDuration
    public class AnimateSprite : MonoBehaviour
    {
        [Serializable]
        public class AnimateSpriteData
        {
            public Sprite[] frames = new Sprite[0];
            public float frameDuration = 0.1f;
        }

        public AnimateSpriteData data = new AnimateSpriteData();

        private SpriteRenderer spriteRenderer;
        private float elapsed;

        private void OnEnable()
        {
            elapsed = 0f;
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        // Also called by the FX that releases it: back to the first frame
        public void OnDisable()
        {
            elapsed = 0f;
            if (spriteRenderer && data.frames.Length > 0)
            {
                spriteRenderer.sprite = data.frames[0];
            }
        }

        private void Update()
        {
            // With no renderer, no frames or a non-positive frame duration, the sprite is left as
            // it is. This check also keeps the division below from dividing by zero.
            if (!spriteRenderer || data.frames.Length == 0 || data.frameDuration <= 0f)
            {
                return;
            }
            elapsed += Time.deltaTime;
            // With frameDuration 0.1 and 4 frames, 0.35 s gives index 3 and 0.45 s wraps to 0.
            spriteRenderer.sprite = data.frames[(int)(elapsed / data.frameDuration) % data.frames.Length];
        }
    }
}
