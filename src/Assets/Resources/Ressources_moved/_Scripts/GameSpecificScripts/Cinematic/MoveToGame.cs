/*
 * A pooled projectile that waits for a nonzero target, then steers toward it in 2D each frame. Its
 * direction turns gradually and its speed follows curves sampled over elapsed time. Within
 * minDistToImpact of the target it spawns an impact effect tinted with the current color, stops
 * particle emission, and returns itself to the pool after a delay. OnInstantiate resets the
 * per-use state between pool uses. ChangeColor sets the color used both on the object and on the
 * impact effect, and works whether it is called before or after the first Update.
 */
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Visual;
using System.Collections;
using UnityEngine;


public class MoveToGame : MonoBehaviour, IPooled
{
    [Header("Move")]
    public float speed = 5;
    public float rotationSpeed = 5;
    public float minDistToImpact = 1f;
    public float normalTime = 2.5f;
    public AnimationCurve rotationSpeedDependingOnTime;
    public AnimationCurve speedDependingOnTime;

    public Color neutralColor = Color.white;
    public GameObject toChangeColor;

    [Header("Impact")]
    public ParticleSystem[] toEnableDisable;
    public MagicAsset fxOnImpact;
    public float timeAfterImpactToDestroy = 2f;

    bool fadeOut = false;
    private bool init = false;
    private Vector3 target;
    private float timeSinceFadeOut = 0;
    /// <summary>
    /// Starting as up makes the first frames head upward before the lerp bends the direction toward
    /// the target.
    /// </summary>
    private Vector2 currentDirection = Vector2.up;
    private float currentSpeed;
    private float timeSinceMove;
    private bool changedColor;
    private Color desiredColor;

    public IEnumerator OnPrePool()
    {
        yield break;
    }

    public void OnInstantiate()
    {
        init = false;
        // Resetting target to zero makes Init wait until SetTarget is called again for this pool
        // use.
        target = Vector3.zero;
        fadeOut = false;
        timeSinceFadeOut = 0;
        currentDirection = Vector2.up;
        currentSpeed = 0;
        timeSinceMove = 0;
        changedColor = false;
    }

    public void OnRelease() { }

    void Update()
    {
        if (!init)
        {
            Init();
        }

        // Init may set init during this same frame, so the second check lets movement start on
        // that frame instead of one frame later.
        if(init)
        {
            if(fadeOut)
            {
                UpdateFadeOut();
            }
            else
            {
                UpdateMove();
                // Converting to Vector2 drops z, so only the XY distance decides the impact.
                if(Vector2.Distance(target, transform.position) < minDistToImpact)
                {
                    StartFadeOut();
                }
            }
        }
    }

    private void UpdateMove()
    {
        // This is elapsed time over normalTime, not a distance: after 1.25 s with normalTime 2.5
        // it is 0.5. Once normalTime has passed, the curves are sampled at values above 1.
        float normalizedDistance = timeSinceMove / normalTime;
        Vector2 toTarget = target - transform.position;
        // Vector2.Lerp clamps its factor to 0..1, so a large factor snaps straight to the target
        // direction. Lerping between two unit vectors gives a shorter vector, so the step is
        // slower while turning sharply.
        currentDirection = Vector2.Lerp(currentDirection, toTarget.normalized, Time.deltaTime * rotationSpeed * rotationSpeedDependingOnTime.Evaluate(normalizedDistance));
        currentSpeed = speedDependingOnTime.Evaluate(normalizedDistance) * speed;
        // The step is capped at the remaining distance to the target, so one frame can never carry
        // the object past it.
        transform.position = Vector2.MoveTowards(transform.position, ((Vector2)transform.position) + currentDirection * currentSpeed * Time.deltaTime, toTarget.magnitude);

        timeSinceMove += Time.deltaTime;
    }

    private void UpdateFadeOut()
    {
        timeSinceFadeOut += Time.deltaTime;
        if(timeSinceFadeOut > timeAfterImpactToDestroy)
        {
            PoolManager.Release(gameObject, false);
        }
    }

    private void StartFadeOut()
    {
        fadeOut = true;
        // The effect spawns at the target point rather than at the projectile's current position.
        GameObject fx = FxSpawner.SpawnFx(fxOnImpact, target, default, false, null, null, default);
        if (fx)
        {
            IColorHelper.ApplyColorToGameObject(desiredColor, fx, true, true, false);
        }

        // Only emission is turned off, so particles already emitted can finish while the release
        // delay runs.
        for (var i = 0; i < toEnableDisable.Length; i++)
        {
            if (toEnableDisable[i])
            {
                ParticleSystem.EmissionModule module = toEnableDisable[i].emission;
                module.enabled = false;
            }
            
        }

    }

    public void SetTarget(Vector3 target)
    {
        this.target = target;
    }

    private void Init()
    {
        // Vector3.zero means no target yet, so a target exactly at the origin never starts the
        // movement.
        if (Vector3.zero != target)
        {
            init = true;
            for (var i = 0; i < toEnableDisable.Length; i++)
            {
                if (toEnableDisable[i])
                {
                    ParticleSystem.EmissionModule module = toEnableDisable[i].emission;
                    module.enabled = true;
                }
            }

            // The neutral color applies only when ChangeColor has not already been called for this
            // use.
            if(!changedColor && toChangeColor)
            {
                desiredColor = neutralColor;
                IColorHelper.ApplyColorToGameObject(neutralColor, toChangeColor, true, true, false);
            }
        }
    }

    public void ChangeColor(Color color)
    {
        // This flag stops Init from overwriting the chosen color with the neutral one.
        changedColor = true;
        desiredColor = color;
        if (toChangeColor)
        {
            IColorHelper.ApplyColorToGameObject(color, toChangeColor, true, true, false);
        }
    }
}
