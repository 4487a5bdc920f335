/*
 * Runs timed fades of a single value and hands each frame's result to the subclass through
 * DoAnimate. Update feeds Animate two clocks: one restarted on enable, and a death clock that
 * stays at -1 until a DeathManager death event sets it to 0. Animate maps a clock reading to a
 * value through a FadeInfo, either by linear interpolation or by its curve.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using Magic;
using Magic.Helpers;

public abstract class AnimateVarialbeBehaviour : MagicBehavior
{
    [Serializable]
    public class FadeInfo
    {
        public float initialValue;
        public float targetValue;
        public float delay;
        public float duration;

        public enum FadeType
        {
            Linear,
            Curve
        }

        public FadeType type;

        public AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    }

    public FadeInfo fadeOnEnable = new FadeInfo
    {
        initialValue = 0,
        targetValue = 1,
        duration = 1
    };

    public FadeInfo fadeOnDeath = new FadeInfo
    {
        initialValue = 1,
        targetValue = 0,
        duration = 1
    };

    public FadeInfo fadeOnTeleport = new FadeInfo
    {
        initialValue = 1,
        targetValue = 0,
        duration = 1
    };

    public float distanceTeleport = 1;

    public bool animateOnEnable;
    public bool animateOnDeath;
    public bool animateOnTeleport;

    public DeathManager deathManager;

    float timer;
    float deathTimer;
    Vector2 lastPosition;

    protected float teleportTimer;
    protected Vector3 lastTeleportPosition;

    /// <summary>
    /// Called with the faded value on each frame the fade window is open; the subclass maps it onto
    /// a visual.
    /// </summary>
    protected abstract void DoAnimate(float value);

    public void OnEnable()
    {
        if (deathManager != null)
        {
            deathManager.OnDeath += OnDeath;
        }

        timer = 0;
        // -1 marks that no death has happened yet; with a non-negative delay, Animate rejects that
        // reading at once.
        deathTimer = -1;
    }

    public void OnDisable()
    {
        if (deathManager != null)
        {
            deathManager.OnDeath -= OnDeath;
        }
    }


    private void OnDeath(DeathManager obj)
    {
        deathTimer = 0;
    }


    public void Update()
    {
        if (animateOnEnable)
        {
            Animate(timer, fadeOnEnable);
        }

        if (animateOnDeath)
        {
            Animate(deathTimer, fadeOnDeath);
        }

        // The clocks advance only after Animate has run, so the first frame after enable is
        // evaluated at 0 and yields the initial value.
        timer += Time.deltaTime;

        if (deathTimer != -1)
        {
            deathTimer += Time.deltaTime;
        }
    }

    private void Animate(float timer, FadeInfo fadeInfo)
    {
        try
        {
            // The extra Time.deltaTime lets one frame past the end through, where lerpValue clamps
            // to 1 and the target is applied. For example, with delay 0 and duration 1, a reading
            // of 1.01 still passes and gives targetValue.
            if (timer < fadeInfo.delay || timer > fadeInfo.delay + fadeInfo.duration + Time.deltaTime)
                return;

            float lerpValue = Mathf.Clamp01((timer - fadeInfo.delay) / fadeInfo.duration);
            float resultValue = 0;

            switch (fadeInfo.type)
            {
                case FadeInfo.FadeType.Linear:
                    resultValue = Mathf.Lerp(fadeInfo.initialValue, fadeInfo.targetValue, lerpValue);
                    break;
                case FadeInfo.FadeType.Curve:
                    // Curve mode uses the curve's output directly and ignores initialValue and
                    // targetValue.
                    resultValue = fadeInfo.curve.Evaluate(lerpValue);
                    break;
            }

            DoAnimate(resultValue);
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e);
        }
    }


    protected override void LinkAllDependencies()
    {
        if (deathManager == null)
        {
            deathManager = controller.transform.root.GetComponentInChildren<DeathManager>();
        }
    }
}
