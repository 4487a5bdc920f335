/*
 * Base for combat behaviours; the updater calls its frame hooks and asks CanChoose before a
 * decision is picked.
 */
using UnityEngine;

public abstract class CombatBehavior : MagicBehavior
{
    public virtual void EnterBehaviour()
    {
    }
    public abstract void CombatFixedUpdate();
    public abstract void CombatUpdate();
    public abstract void ExitBehaviour();
    public abstract bool CanChoose();
}
