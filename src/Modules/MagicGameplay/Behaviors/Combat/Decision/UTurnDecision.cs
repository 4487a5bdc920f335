/*
 * Settings for a decision that turns the controller, either toward a fixed left or right or by
 * flipping its current facing. direction is ignored for Flip.
 */
using System;
using UnityEngine;

[Serializable]
public class UTurnDecision : GenericCombatBehaviorHandler.GenericAttackDecision<UTurnDecisionLink>
{
    public enum UTurnType
    {
        ChooseDirection,
        Flip
    }

    public enum UturnDirection
    {
        Left,
        Right
    }

    public UTurnType uturnType;
    public UturnDirection direction;
    
    public override string DescriptionPrefix => $"UTurn : {(uturnType == UTurnType.Flip ? "Flip" : direction == UturnDirection.Left ? "Left" : "Right")}";
}
