/*
 * Decides when an enemy leaves combat and whether any attack decision is usable right now.
 * Settings come from allData, whose current entry is chosen from flags in SetThisFlags.
 * ShouldExitCombat reads the loss rule from that entry and combines the wall/cliff checker,
 * AtLeastOnePossibleAtk and the facing test in IsControllerPositionIsFine. When dependencies are
 * linked, unset references to the wall checker, the combat behaviour and the U-turn handler are
 * filled from the controller's children.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CombatBehaviorHandler : GenericCombatBehaviorHandler, IFlagable, IDuplicable
{
    [Serializable]
    public class CombatBehaviorCouple : FlagDataCouple<CombatBehaviorData> { }
    [Serializable]
    public class CombatBehaviorFlagToData : FlagToDataList<CombatBehaviorData, CombatBehaviorCouple> { }

    public CombatBehavior myCombatBehavior;
    public WallCheckController walls;
    public UturnHandler uturn = null;

    public CombatBehaviorFlagToData allData = new CombatBehaviorFlagToData();

    /// <summary>
    /// This handler's own data is refreshed from the flags first, then the base class receives the
    /// same list.
    /// </summary>
    public override void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
        base.SetThisFlags(flags);
    }

    public bool ShouldExitCombat(MagicCustomController target)
    {
        // A missing or destroyed target always ends combat.
        if (!target)
            return true;
        bool toReturn = false;
        // None never drops the target, and NoPossibleAtk drops it as soon as no decision is
        // usable. Each wall/cliff rule needs all three of these: an obstacle ahead (this part
        // counts as true when there is no wall checker), no usable decision, and a passing facing
        // test.
        switch (allData.CurrentData.loosePlayerType)
        {
            case CombatBehaviorData.LoosePlayerType.None:
                toReturn = false;
                break;
            case CombatBehaviorData.LoosePlayerType.NoPossibleAtk:
                toReturn = !AtLeastOnePossibleAtk(target);
                break;
            case CombatBehaviorData.LoosePlayerType.NoPossibleAtkAndWallOrCliff:
                toReturn = (!walls || walls.HasWallOrCliffFront) && !AtLeastOnePossibleAtk(target) && IsControllerPositionIsFine(target);
                break;
            case CombatBehaviorData.LoosePlayerType.NoPossibleAtkAndCliff:
                toReturn = (!walls || walls.HasCliffFront) && !AtLeastOnePossibleAtk(target) && IsControllerPositionIsFine(target);
                break;
            case CombatBehaviorData.LoosePlayerType.NoPossibleAtkAndWall:
                toReturn = (!walls || walls.HasWallFront) && !AtLeastOnePossibleAtk(target) && IsControllerPositionIsFine(target);
                break;
        }
        return toReturn;
    }

    /// <summary>
    /// Check if we could a least attack the target, remember to check if the exit requirement is fulfilled before this call.
    /// </summary>
    /// <param name="target">CharacterStats that you want to check attack requirement with</param>
    /// <returns>True if has any possible decision</returns>
    public override bool AtLeastOnePossibleAtk(MagicCustomController target)
    {
        // With no active decision list, or while a global cooldown is running, nothing can be
        // attempted.
        if (allDecisions.CurrentData == null)
            return false;
        if (globalCooldownTimer > 0)
            return false;
        // Returns true on the first decision that has a linker, whose own cooldown is over, and
        // whose linker accepts the target now. An empty list gives false.
        for (int i = 0; i < allDecisions.CurrentData.possibleDecisions.Count; i++)
        {
            GenericAttackDecisionLinker link = null;
            decisionToLinkDict.TryGetValue(allDecisions.CurrentData.possibleDecisions[i], out link);
            if (link != null && CooldownDecisionIsDone(allDecisions.CurrentData.possibleDecisions[i])
                && link.CanBeDoneNow(allDecisions.CurrentData.possibleDecisions[i], target))
                return true;
        }
        return false;
    }

    public bool IsControllerPositionIsFine(MagicCustomController target)
    {
        // When the look-at option is off, facing never blocks the exit.
        if (!allData.CurrentData.checkLookAtForWallClif)
            return true;
        if (uturn)
        {
            // Compares the target's side with the sprite facing. A target at x=10 and a controller
            // centre at x=4 give dir.x=6 and sign 1, so the test passes when the sprite direction
            // is 1. Mathf.Sign returns 1 for 0, so a target straight above counts as being on the
            // right.
            Vector3 dir = target.transform.position - uturn.mov.GetControllerCenter();
            return (Mathf.Sign(dir.x) == uturn.GetSpriteDirection());
        }
        // Look-at checking is on but there is no U-turn handler, so the position never counts as
        // fine.
        return false;
    }



    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        // References set in the inspector are kept; only unset ones are searched for in the
        // controller's children.
        if (walls == null)
            walls = controller.GetComponentInChildren<WallCheckController>();
        if (myCombatBehavior == null)
            myCombatBehavior = controller.GetComponentInChildren<CombatBehavior>();
        if (uturn == null)
            uturn = controller.GetComponentInChildren<UturnHandler>();
    }
}
