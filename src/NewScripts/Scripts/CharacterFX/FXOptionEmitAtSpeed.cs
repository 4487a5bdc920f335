/*
 * Switches all of the owning FX's particle systems and visual effects on only while speed reaches
 * the threshold. Activation stops every emitter and resets the tracking flag. Each Update then
 * starts or stops emitters when speedScale crosses 1. Particle systems are toggled according to
 * their own play state, while visual effects are toggled as a group through a flag so they change
 * only on a transition.
 */
using System;
using UnityEngine;
using UnityEngine.VFX;

[Serializable]
public class FXOptionEmitAtSpeed : FXOptionDependOnSpeed
{
    private bool visualEffectsEmitting;

    public override void OnActivation(ControllerMovement move)
    {
        base.OnActivation(move);
        foreach (ParticleSystem ps in FX.particleSystems) {
            SetEmitterEmissionState(ps, false);
        }

        foreach (VisualEffect ve in FX.visualEffects) {
            SetEmitterEmissionState(ve, false);
        }
        visualEffectsEmitting = false;
    }

    public override void Update()
    {
        base.Update();

        // Because speedScale is capped at 1, this branch means speed is at least the threshold;
        // with threshold 4, a speed of 4 starts emission.
        if (speedScale >= 1f) {
            foreach (ParticleSystem ps in FX.particleSystems) {
                // Only stopped systems are restarted, so running ones are not played again every
                // frame.
                if (ps.isStopped) {
                    SetEmitterEmissionState(ps, true);
                }
            }

            // The flag stands in for the visual effects' own state, so Play and Stop are called
            // only when the speed crosses the threshold.
            if (!visualEffectsEmitting) {
                foreach (VisualEffect ve in FX.visualEffects) {
                    SetEmitterEmissionState(ve, true);
                }
                visualEffectsEmitting = true;
            }
        }
        else if (speedScale < 1f) {
            foreach (ParticleSystem ps in FX.particleSystems) {
                if (ps.isPlaying) {
                    SetEmitterEmissionState(ps, false);
                }
            }

            if (visualEffectsEmitting) {
                foreach (VisualEffect ve in FX.visualEffects) {
                    SetEmitterEmissionState(ve, false);
                }
                visualEffectsEmitting = false;
            }
        }
    }

    private void SetEmitterEmissionState(ParticleSystem emitter, bool emit)
    {
        if (emit)
        {
            emitter.Play();
        }
        else
        {
            emitter.Stop();
        }
    }

    private void SetEmitterEmissionState(VisualEffect emitter, bool emit)
    {
        if (emit)
        {
            emitter.Play();
        }
        else
        {
            emitter.Stop();
        }
    }
}
