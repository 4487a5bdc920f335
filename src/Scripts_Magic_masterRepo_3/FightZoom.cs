/*
 * Runs a timed camera zoom by offsetting fightCameraEffectHandler, a child of the camera rig,
 * toward a target, and then eases it back to zero. PerformZoom stores the parameters on the
 * singleton and starts the zoom. LateUpdate then lerps the handler's local position each frame
 * toward the target's offset position at depth zoomZValueTarget, and counts elapsed scaled or
 * unscaled time. Once the duration has passed, the zoom ends and the stored callback runs once.
 * StopZoom ends a zoom early and fires the callback. StopZoomInstant also snaps the handler back.
 */
using System;
using System.Linq;
using FMOD.Studio;
using Cinemachine;
using UnityEngine;

public class FightZoom : SingletonMagic<FightZoom>
{
    public GameObject fightCameraEffectHandler;

    Transform target;
    Vector3 offset;
    float zoomSpeed;
    float zoomOutSpeed;
    float zoomZValueTarget;
    float zoomDuration;

    bool unscaled;

    bool isPerformingZoom;
    float zoomedSince;
    Action callback;



    public void Start()
    {
        Magic.Helpers.MagicDebug.Assert(fightCameraEffectHandler == null, "no fightCameraEffectHandler linked in FightZoom component");
    }

    public static void PerformZoom(Transform target, Vector3 offset, float zoomSpeed, float unZoomSpeed, float zoomZValueTarget, float zoomDuration, Action callback = null, bool unscaled = false)
    {
        // Requires the singleton to exist. A zoom already in progress is overwritten and its
        // callback replaced without being invoked.
        singleton.zoomedSince = 0;

        singleton.target = target;
        singleton.offset = offset;
        singleton.zoomSpeed = zoomSpeed;
        singleton.zoomOutSpeed = unZoomSpeed;
        singleton.zoomZValueTarget = zoomZValueTarget;
        singleton.zoomDuration = zoomDuration;
        singleton.isPerformingZoom = true;

        singleton.callback = callback;

        singleton.unscaled = unscaled;
    }

    public static void StopZoom()
    {
        if (singleton)
        {
            // With zoomOutSpeed at 0 the ease-back lerp factor is 0, so the handler stays put
            // unless it is already within the snap distance.
            singleton.zoomSpeed = 0;
            singleton.zoomOutSpeed = 0;
            singleton.zoomDuration = 0;
            singleton.zoomZValueTarget = 0;
            singleton.zoomedSince = 0;
            singleton.isPerformingZoom = false;

            if (singleton.callback != null)
            {
                singleton.callback();
                // The callback is cleared after it is invoked, so it fires only once even if
                // StopZoom is called again.
                singleton.callback = null;
            }
        }
    }

    public static void StopZoomInstant()
    {
        if (singleton)
        {
            StopZoom();
            // Setting the position directly skips the gradual ease-back that LateUpdate would
            // otherwise perform.
            singleton.fightCameraEffectHandler.transform.localPosition = new Vector3(0, 0, 0);
        }
    }




    protected void LateUpdate()
    {
       FightZoomHandling();
    }

    private void FightZoomHandling()
    {
        if (!fightCameraEffectHandler)
        {
            return;
        }
        if (PauseManager.IsPaused)
        {
            return;
        }

        if (isPerformingZoom && target)
        {

            // World-space difference between target plus offset and the handler's parent, written
            // directly as a local position.
            float oX = target.transform.position.x + offset.x - fightCameraEffectHandler.transform.parent.position.x;
            float oY = target.transform.position.y + offset.y - fightCameraEffectHandler.transform.parent.position.y;

            zoomedSince += singleton.unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
            // The lerp factor is deltaTime × zoomSpeed, giving an exponential approach: at
            // zoomSpeed 5 and 60 fps the handler covers about 8% of the remaining gap each frame,
            // and a factor of 1 or more reaches the goal at once.
            fightCameraEffectHandler.transform.localPosition = Vector3.Lerp(fightCameraEffectHandler.transform.localPosition, (new Vector3(oX, oY, zoomZValueTarget)), (singleton.unscaled ? Time.unscaledDeltaTime : Time.deltaTime) * zoomSpeed);

            // The duration is checked after the move, so the frame that ends the zoom still moves
            // the handler.
            if (zoomedSince > zoomDuration)
            {
                zoomDuration = 0;
                zoomZValueTarget = 0;
                zoomedSince = 0;
                isPerformingZoom = false;

                if (singleton.callback != null)
                {
                    singleton.callback();
                    singleton.callback = null;
                }
            }
        }
        else if (fightCameraEffectHandler.transform.localPosition != Vector3.zero)
        {
            // The ease-back is skipped when every spawned player is in GodMode. Because All is
            // true for an empty list, it is also skipped when no players are spawned.
            if (!PlayerSpawner.SpawnedPlayers.All(contr => contr != null && contr.Statemachine.IsStateActive("GodMode")))
            {
                // Snaps to zero once the handler is closer than about 0.32 units (squared length
                // 0.1), because the lerp alone would never reach zero exactly.
                if (fightCameraEffectHandler.transform.localPosition.sqrMagnitude < .1f)
                    fightCameraEffectHandler.transform.localPosition = new Vector3(0, 0, 0);
                else
                {
                    fightCameraEffectHandler.transform.localPosition = Vector3.Lerp(fightCameraEffectHandler.transform.localPosition, (new Vector3(0, 0, 0)), (singleton.unscaled ? Time.unscaledDeltaTime : Time.deltaTime) * zoomOutSpeed);
                }
            }
        }
    }

}
