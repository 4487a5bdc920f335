/*
 * Shows or hides each listed object according to whether the owning controller holds that object's
 * flag, re-evaluated on every SetThisFlags call.
 */
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SetActiveIfFlag : MagicBehavior, IFlagable
{
    [Serializable]
    public class FlagObjectCouple
    {
        public Flag flag;
        public GameObject gameObject;
    }
    public FlagObjectCouple[] flagObjectCouples;

    public void SetThisFlags(List<Flag> flags)
    {
        for (int i = 0; i < flagObjectCouples.Length; i++)
        {
            // Null couples and couples without an object are skipped.
            if (flagObjectCouples[i] != null && flagObjectCouples[i].gameObject)
            {
                // State comes from controller.ContainsFlag rather than the passed list; an object
                // whose flag is absent is deactivated.
                flagObjectCouples[i].gameObject.SetActive(controller.ContainsFlag(flagObjectCouples[i].flag));
            }
        }
    }

    protected override void LinkAllDependencies()
    {
        
    }
}
