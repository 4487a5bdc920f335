/*
 * Reacts to a destroyable chest's death by playing feedback, dropping loot and running configured
 * actions. Flags given through SetThisFlags decide which DestroyableChestDeathData entry allData
 * exposes as CurrentData, and ReactToDeath reads that entry. Loot sources are gathered once in
 * OnStart from child components, so OnStart must run before a death for any loot to drop.
 */
using System;
using System.Collections.Generic;
using Magic.RoomEditor;
using Sirenix.OdinInspector;
using UnityEngine;

public class DestroyableChestDeathManager : DeathManager, IFlagable, IOnStart
{
    [Serializable]
    public class Couple : FlagDataCouple<DestroyableChestDeathData>
    {
    }
    
    [Serializable]
    public class FlagToData : FlagToDataList<DestroyableChestDeathData, Couple>
    {
        
    }
    
    public FlagToData allData = new FlagToData();

    public ControllerAnimation anim;
    public MapIconOwner mapIcon;
    public GameObject[] toDisable;
    public GameObject[] toEnable;

    private ILootable[] lootBehaviors;

    /// <summary>
    /// Deactivation runs before activation, so an object listed in both arrays ends up active.
    /// </summary>
    public void DisableObjects()
    {
        for (int d = 0; d < toDisable.Length; d++)
        {
            toDisable[d].SetActive(false);
        }

        for (int e = 0; e < toEnable.Length; e++)
        {
            toEnable[e].SetActive(true);
        }
    }

    public override void ReactToDeath()
    {
        // The base call fires OnDeath first and catches its exceptions, so the chest steps below
        // still run.
        base.ReactToDeath();

        if (mapIcon)
        {
            mapIcon.Hide();
        }

        if (anim && allData != null && allData.CurrentData != null)
        {
            anim.PlayAnim(allData.CurrentData.animToPlay);
        }
        
        // Stays null until OnStart has run.
        if (lootBehaviors != null)
        {
            for (int h = 0; h < lootBehaviors.Length; h++)
            {
                lootBehaviors[h].DoLoot();
            }   
        }

        if (allData != null && allData.CurrentData != null)
        {
            for (int f = 0; f < allData.CurrentData.toDoOnDeath.Length; f++)
            {
                // Empty slots in the action array are skipped, and each set action receives this
                // manager.
                if (allData.CurrentData.toDoOnDeath[f])
                {
                    allData.CurrentData.toDoOnDeath[f].Action(this);
                }
            }
        }

        DisableObjects();
    }
    
    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        
        if (anim == null)
        {
            anim = controller.GetComponentInChildren<ControllerAnimation>();
        }

        if (mapIcon == null)
        {
            mapIcon = controller.GetComponentInChildren<MapIconOwner>();
        }
    }
    
    public void OnStart()
    {
        lootBehaviors = GetComponentsInChildren<ILootable>();
    }
}
