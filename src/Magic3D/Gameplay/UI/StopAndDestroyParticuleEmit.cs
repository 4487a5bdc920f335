/*
 * Stops a pooled particle effect and returns it to the pool once it has played out. Awake collects
 * the emitters, notes whether any loops and records the longest start lifetime. OnEnable then
 * picks the update strategy. Looping effects run for loopDuration, are stopped, then wait out the
 * lifetime. Non-looping effects wait the lifetime straight away. Update advances the shared timer
 * and calls the current strategy.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using System;
using UnityEngine;

public class StopAndDestroyParticuleEmit : MonoBehaviour
{
    public ParticleSystem[] particleEmits;
    public bool useUnscaledTime;

    float maxLifeDuration;
    float timer;
    bool oneEmitterIsLooping;
    public void Awake()
    {
        if (particleEmits == null || particleEmits.Length == 0)
        {
            // The true argument includes inactive children, so emitters on disabled child objects
            // are found too.
            particleEmits = GetComponentsInChildren<ParticleSystem>(true);
        }
        for (int i = 0; i < particleEmits.Length; i++)
        {
            if (particleEmits[i])
            {
                if (particleEmits[i].main.loop)
                {
                    oneEmitterIsLooping = true;
                    break;
                }
            }
        }
        for (int i = 0; i < particleEmits.Length; i++)
        {
            if (particleEmits[i])
            {
                // Taking the larger of constant and constantMax covers both fixed and
                // random-between-two-constants lifetimes; for example, 1.5 and 3 give 3.
                maxLifeDuration = Mathf.Max(maxLifeDuration, Mathf.Max(particleEmits[i].main.startLifetime.constant, particleEmits[i].main.startLifetime.constantMax));
            }
        }
    }
    public void OnEnable()
    {
        if (particleEmits == null || particleEmits.Length == 0)
        {
            // With no emitters, the object goes straight back to the pool and no strategy is set.
            PoolManager.Release(gameObject);
            return;
        }
        if (oneEmitterIsLooping)
        {
            timer = 0;
            UpdateStrategy = UpdateLoopingParticules;
        }
        else
        {
            Release();
        }
    }
    public float loopDuration = 5;
    public void Update()
    {
        try
        {
            // With useUnscaledTime, the timer still advances while Time.timeScale is 0.
            timer += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

            UpdateStrategy();
        }
        catch (Exception)
        {
        }
    }
    void UpdateDyingParticules()
    {
        if (timer > maxLifeDuration)
        {
            for (int i = 0; i < particleEmits.Length; i++)
            {
                PoolManager.Release(this.gameObject);
            }
        }
    }

    void UpdateLoopingParticules()
    {
        if (timer > loopDuration)
        {
            for (int i = 0; i < particleEmits.Length; i++)
            {
                if (particleEmits[i])
                {
                    particleEmits[i].Stop();
                }
            }
            Release();
        }
    }
    public void Release()
    {
        // Resetting the timer makes the lifetime wait count from the moment emission stops, not
        // from enable.
        timer = 0;
        UpdateStrategy = UpdateDyingParticules;
    }
    System.Action UpdateStrategy;
}
