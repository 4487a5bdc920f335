/*
 * Blocks the controller from turning around during part of an attack. With U-turns disallowed and
 * a zero lock offset, Lock runs at the end of the start frame. Otherwise OnAtkUpdate locks once
 * attack time passes lockUturnOffset. doLock and doUnLock make each switch happen once per attack,
 * and exit always re-enables U-turns.
 */
using Magic.Helpers;
using UnityEngine;

public class UturnLockAttackBehaviour : GenericAttackBehavior
{
    public UturnHandler uturn = null;

    bool doLock = false;
    bool doUnLock = false;

    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        base.OnAtkStart(data, atk);
        doLock = false;
        doUnLock = false;
        var uturnData = data as UturnLockAttackData;
        if(uturnData && !uturnData.canPerformUturn && uturnData.lockUturnOffset == 0)
        {
            MagicUtility.RunAtEndOfFrame(Lock);
        }
    }

    void Lock()
    {
        // Calls FlipCharacter when a turn is already under way, before disabling further turns.
        if(uturn.IsPerformingUturn())
        {
            uturn.FlipCharacter(true);
        }
        uturn.CanPerformUturn = false;
        doLock = true;
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f = null)
    {
        base.OnAtkExit(data, f);
        uturn.CanPerformUturn = true;
    }

    public override void OnAtkUpdate(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkUpdate(atkTime, duration, data);
        var uturnData = data as UturnLockAttackData;

        if (!doLock && uturnData && !uturnData.canPerformUturn && atkTime > uturnData.lockUturnOffset)
        {
            uturn.CanPerformUturn = false;
            doLock = true;
        }
        // Unlocks early once the remaining time drops below the end offset. For example, a
        // duration of 2 with an offset of 0.3 unlocks after 1.7.
        if (doLock && !doUnLock && uturnData && !uturnData.canPerformUturn && (duration - atkTime) < uturnData.unlockUturnEndOffset)
        {
            uturn.CanPerformUturn = true;
            doUnLock = true;
        }

    }

    #region Detect

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();

        if (uturn == null)
            uturn = controller.GetComponentInChildren<UturnHandler>();
    }

    #endregion

}
