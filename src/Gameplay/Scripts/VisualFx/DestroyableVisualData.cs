/*
 * Settings for a breakable visual: whether it comes back, when it breaks (only on death or after
 * destroyingDuration), actions and sound events for hit, unbreakable and destroyed, and the force,
 * torque, timing and fade values for the pieces.
 */
using Magic.GPE.Link;
using Magic.Packages.MagicLoading.Runtime;
using UnityEngine;

public class DestroyableVisualData : GameData
{
    public bool doNotReactivate;
    public bool destroyOnlyWhenDead;
    [Tooltip("Used if destroyOnlyWhenDead is false")]
    public float destroyingDuration;
    public GameAction[] toDoOnDestroy;
    public GameAction[] toDoOnUnbreakable;

    [EventRefGuidAttribute]
    public string onHitVisualEffectEvent;
    [EventRefGuidAttribute]
    public string onUnbreakableVisualEffectEvent;
    [EventRefGuidAttribute]
    public string onDestroyVisualEffectEvent;

    public float physicForce = 500;
    public float torqueForce = 10;
    public float positionInfluenceOverVelocity = 0.2f;
    public float destroyDuration = 6;
    public float startDuration = 1;
    public float fadeDuration = 1;
}
