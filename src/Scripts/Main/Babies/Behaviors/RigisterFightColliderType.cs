/*
 * Keeps a 2D collider registered with FightColliderIgnoreManager under the chosen type while this
 * component is enabled, and unregisters it under that same type when disabled.
 */
using Magic;
using Magic.Helpers;
using UnityEngine;

public class RegisterFightColliderType : MagicBehavior
{
    public FightColliderIgnoreManager.ColType colliderType = FightColliderIgnoreManager.ColType.Enemy;
    public Collider2D col;
    
    public void OnEnable()
    {
        FightColliderIgnoreManager.Register(colliderType, col);
    }

    public void OnDisable()
    {
        FightColliderIgnoreManager.UnRegister(colliderType, col);
    }

    protected override void LinkAllDependencies()
    {
        // Falls back to a Collider2D on this same object when none was assigned.
        if (col == null)
        {
            col = GetComponent<Collider2D>();
        }
    }
}
