/*
 * Overlays a post-processing profile on the player camera for a set time. Action applies
 * newProfile with a blend, then registers itself with DelayableManager. After duration seconds,
 * PerformActionAtEnd resets the extra volume using the same blend time.
 */
using MurphysLow;
using UnityEngine;
using UnityEngine.Rendering;
using Cinemachine.PostFX;
using FMODUnity;
using Magic;
using Sirenix.OdinInspector;
using Cinemachine;

public class PostProcessAction : GameAction, IDelayable
{
    public VolumeProfile newProfile;
    /// <summary>
    /// Seconds before the reset is requested, counted apart from blendDuration.
    /// </summary>
    public float duration = 0.5f;
    public float blendDuration = 0f;

    public override void Action(MonoBehaviour actionCaller)
    {
        SerializedSingletonMagic<ClassicPlayerCamera>.singleton.ChangeAdditionnalVolume(newProfile, 1, blendDuration);

        DelayableManager.AddDelayable(this, duration, null, false, true, "");
    }

    public void PerformActionAtEnd(object param, float totalTime)
    {
        SerializedSingletonMagic<ClassicPlayerCamera>.singleton.ResetAdditionnalVolume(1, blendDuration);
    }

    public void PerformActionEveryFrame(object param, float remainingTime, float totalTime) {}
}
