/*
 * Settings that OnHitCollidersBehavior reads to decide which hits destroy the object, which
 * colliders it ignores, the destroy animation and delay, and the actions run on ground or enemy
 * hits.
 */
using UnityEngine;

public class OnHitCollidersData : GameData
{
    public enum DestroyOnHitBehavior
    {
        None,
        Ground, 
        Enemies,
        Both,
        BothAndYourself,
        GroundAndYourself
    }

    public string animToPlayOnDestroy;
    public float waitBeforeEffectiveDestroy;

    public DestroyOnHitBehavior destroyOnHit;

    public bool forbiddenTagMask;
    public string[] forbiddenTags;

    public bool onlyNotUsedByEffectors = true;

    [Space] public GameAction[] actionOnDestroyOnGround;
    [Space] public GameAction[] actionOnDestroyOnEnemy;
}
