/*
 * Damages every collider that overlaps the attack shapes of the caller's FightCollider. Damage per
 * hit comes from ApplyDamageInZoneAction.ApplyDamage, and fightData.raycastMask serves as the
 * layer filter. Action resolves the FightCollider and FightComponent from the caller's controller,
 * captures the collider's position and runs the overlap now or after delay seconds.
 * EffectiveApplyDamage gathers the hits from each attack collider into buffer2 and then damages
 * each entry.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class ApplyDamageUsingFightColliderAction : ApplyDamageInZoneAction
{
    public float delay = 0.1f;
    public float overrideRadius = -1;
    private List<Collider2D> buffer2 = new List<Collider2D>();
    /// <summary>
    /// A fixed 64-slot array is reused by both NonAlloc queries, so each shape reports at most 64
    /// overlaps.
    /// </summary>
    private Collider2D[] buffer = new Collider2D[64];
    public override void Action( MonoBehaviour actionCaller )
    {
        if ( !( actionCaller is MagicBehavior ) )
            return;

        FightCollider fightC = null;
        FightComponent fightComp = null;
        MagicBehavior mActionCaller = actionCaller as MagicBehavior;
        mActionCaller.controller.TryGetSpecificBehavior( out fightComp );
        if ( mActionCaller.controller.TryGetSpecificBehavior( out fightC ) )
        {
            // The position is captured now, so a delayed overlap uses where the collider was when
            // Action was called.
            Vector2 fightColPos = fightC.transform.position;

            if ( delay <= 0 )
            {
                // Falls back to the FightCollider's CurrentFightComponent when the controller has
                // no FightComponent.
                EffectiveDoAction( fightC, fightComp == null ? fightC.CurrentFightComponent : fightComp, fightColPos );
            }
            else
            {
                MagicUtility.RunAfter( () => { EffectiveDoAction( fightC, fightComp == null ? fightC.CurrentFightComponent : fightComp, fightColPos ); }, delay );
            }
        }
    }

    private void EffectiveDoAction( FightCollider fightC, FightComponent fightComp, Vector2 fightColPos )
    {
        // buffer2 is instance state shared across runs, and it is cleared at the start of each
        // run.
        buffer2.Clear();
        EffectiveApplyDamage( fightC, fightComp, (int)fightData.raycastMask, fightColPos);
    }

    private void EffectiveApplyDamage(FightCollider fightC, FightComponent fightComp, int filter, Vector2 fightColPos)
    {
        for (int i = 0; i < fightC.atkCols.Count; i++)
        {
            if (fightC.atkCols[i] is CircleCollider2D)
            {
                // The offset is scaled component-wise by lossyScale. For example, offset (1,0)
                // with scale (-2,2) at (5,3) gives a center of (3,3).
                Vector2 position = fightC.atkCols[i].offset * fightC.atkCols[i].transform.lossyScale + fightColPos;
                // overrideRadius is used only when it is strictly positive, so the default of -1
                // keeps the collider's own GetRange().
                float radius = overrideRadius > 0 ? overrideRadius : fightC.atkCols[i].GetRange();
                int count = Physics2D.OverlapCircleNonAlloc(position, radius, buffer, filter);
                for (int j = 0; j < count; j++)
                {
                    buffer2.Add(buffer[j]);
                }
            }
            else
            {

                // Non-circle colliders are tested as an unrotated box with the size of their
                // world-space bounds.
                int count = Physics2D.OverlapBoxNonAlloc(fightC.atkCols[i].offset * fightC.atkCols[i].transform.lossyScale + fightColPos, fightC.atkCols[i].bounds.size, 0, buffer, filter);
                for (int j = 0; j < count; j++)
                {
                    buffer2.Add(buffer[j]);
                }
            }
        }

        // A collider hit by two attack shapes appears twice in buffer2 and is passed to
        // ApplyDamage once per entry.
        for (int i = 0; i < buffer2.Count; i++)
        {
            ApplyDamage(fightComp, fightC, buffer2[i]);
        }
    }
}
