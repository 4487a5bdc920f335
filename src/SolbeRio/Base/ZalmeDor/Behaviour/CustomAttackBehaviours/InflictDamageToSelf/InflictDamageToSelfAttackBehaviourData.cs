/*
 * Settings for self-damage: kill outright or deal a flat amount, optionally ignoring armour.
 * OnRefactorization moves a non-zero deprecated timeOffset into the base timing fields.
 */
using System;
using Sirenix.OdinInspector;

public class InflictDamageToSelfAttackBehaviourData : OneTimeAttackSubBehaviorData, IRefactorizationCallback
{
    public override int uniqueID { get => 275; }
    public override Type neededBehavior { get => typeof(InflictDamageToSelfAttackBehaviour); }

    public bool inflictEnoughToKill;
    public int damages = 10;
    public bool ignoreArmor;
    
    #region Deprecated
    public float timeOffset;

    public void OnRefactorization()
    {
        if (timeOffset != 0)
        {
            hasSpecificTiming = true;
            beginTime = timeOffset;
        }
    }

    #endregion

}
