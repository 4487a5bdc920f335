/*
 * Applies short hit deformations to the character's current renderer object: a squash and stretch
 * on its scale and a spin on its z rotation. Each ApplyEffect overload saves its effect data and
 * the renderer object, then starts its effect. OnUpdate advances both effects by frame time and
 * restores the object when an effect ends. Both effects share lastRenderObject. If
 * ControllerAnimation switches renderer object mid-effect, the old object is restored and the
 * effect stops.
 */
using UnityEngine;

public class StretchAndSquashVisualHandler : MagicBehavior, IOnUpdate
{
    public ControllerAnimation controllerAnimation;

    bool performDeformation;
    bool performRotateDeformation;
    float timer;
    float timerRotation;

    float rotateDir;

    Vector3 initScale;
    RotateOnHitAction lastRotateEffectData;

    StretchAndSquashAction lastEffectData;
    GameObject lastRenderObject;

    public void ApplyEffect(StretchAndSquashAction effectData)
    {
        lastEffectData = effectData;
        if (performDeformation)
        {
            // A running squash is undone on the old object first, so its deformed scale isn't
            // captured as the new base.
            lastRenderObject.transform.localScale = initScale;
        }
        lastRenderObject = controllerAnimation.GetCurrentRendererObject();
        initScale = lastRenderObject.transform.localScale;

        performDeformation = true;
    }

    public void ApplyEffect(RotateOnHitAction effectData, float dir)
    {
        lastRotateEffectData = effectData;
        if (performRotateDeformation)
        {
            lastRenderObject.transform.localRotation = Quaternion.identity;
        }
        lastRenderObject = controllerAnimation.GetCurrentRendererObject();

        performRotateDeformation = true;

        rotateDir = dir;
    }

    public void OnUpdate()
    {
        if (performDeformation)
        {
            if (lastRenderObject != controllerAnimation.GetCurrentRendererObject())
            {
                lastRenderObject.transform.localScale = initScale;
                lastRenderObject = controllerAnimation.GetCurrentRendererObject();
                performDeformation = false;
                // This return also skips the rotation update for this frame.
                return;
            }
            if (timer < lastEffectData.duration)
            {
                Vector3 deformation = Vector3.zero;
                // A half sine cycle rises from 0 to the full ratio at mid-duration and falls back.
                // With ratio 0.2 at the halfway point, x shrinks to 0.8 and y grows to 1.2 times
                // the base.
                float value = Mathf.Sin((timer / lastEffectData.duration) * Mathf.PI)
                                      * lastEffectData.deformationRatio;

                deformation = new Vector3(
                    initScale.x - initScale.x * value,
                    initScale.y + initScale.y * value,
                    initScale.z
                );

                lastRenderObject.transform.localScale = deformation;

                timer += Time.deltaTime;
            }
            else
            {
                timer = 0;
                performDeformation = false;
                lastRenderObject.transform.localScale = initScale;
            }
        }


        if (performRotateDeformation)
        {
            if (lastRenderObject != controllerAnimation.GetCurrentRendererObject())
            {
                lastRenderObject.transform.localRotation = Quaternion.identity;
                lastRenderObject = controllerAnimation.GetCurrentRendererObject();
                performRotateDeformation = false;
                return;
            }
            if (timerRotation < lastRotateEffectData.duration)
            {
                // The curve value is multiplied by -180 degrees and signed by dir: a curve value
                // of 0.5 with dir 1 gives -90 degrees about z.
                float val = lastRotateEffectData.rotationChange.Evaluate(timerRotation / lastRotateEffectData.duration) * rotateDir * -180;
                Quaternion rot = Quaternion.Euler(0, 0, val);
                lastRenderObject.transform.localRotation = rot;

                timerRotation += Time.deltaTime;
            }
            else
            {
                timerRotation = 0;
                performRotateDeformation = false;
                // Rotation is always reset to identity, not to a saved rotation.
                lastRenderObject.transform.localRotation = Quaternion.identity;
            }
        }

    }


    protected override void LinkAllDependencies()
    {
        if (controllerAnimation == null)
        {
            controllerAnimation = transform.root.GetComponentInChildren<ControllerAnimation>();
        }
    }
}
