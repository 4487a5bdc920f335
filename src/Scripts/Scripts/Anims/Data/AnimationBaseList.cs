/*
 * Shared single asset listing animation entries, each holding three base clips.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationBaseList : SingletonSerializedScriptableObject<AnimationBaseList>
{
    public List<AnimationBase> listAnimations = new List<AnimationBase>();

    [Serializable]
    public class AnimationBase
    {
        public AnimationClip baseClipX;
        public AnimationClip baseClipY;
        /// <summary>
        /// Clips saved under the old name baseClipZ still load into baseClipB.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("baseClipZ")]
        public AnimationClip baseClipB;
    }
}
