/*
 * Asset pairing a display description with global data modifiers and two action lists. ChooseCode
 * and UnChooseCode run each action of the matching list with the user as caller. ApplyModifier and
 * RemoveModifier log an error on every call, then add or remove each modifier through the
 * GlobalDataModifierManager without using the controller argument.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

public abstract class Code : ScriptableObject
{
    [Tooltip("What will be displayed in UI (ie. 'player life = 20'")]
    public string Description;

    public List<GlobalDataModifier> modifiers;

    public List<GameAction> actionOnChoose;
    public List<GameAction> actionOnUnChose;

    virtual public void ApplyModifier(MagicCustomController controller)
    {
        Debug.LogError("RemoveModifier of code ! Deprecated Code");
        foreach (GlobalDataModifier modifier in modifiers)
        {
            SingletonMagic<GlobalDataModifierManager>.singleton.AddModifier(modifier);
        }
    }

    virtual public void RemoveModifier(MagicCustomController controller)
    {
        Debug.LogError("RemoveModifier of code ! Deprecated Code");
        foreach (GlobalDataModifier modifier in modifiers)
        {
            SingletonMagic<GlobalDataModifierManager>.singleton.RemoveModifier(modifier);
        }
    }

    virtual public void ChooseCode(MagicBehavior user)
    {
        // Every entry must be non-null; a null entry throws and the remaining actions do not run.
        for (int i = 0; i < actionOnChoose.Count; i++)
            actionOnChoose[i].Action(user);
    }

    virtual public void UnChooseCode(MagicBehavior user)
    {
        // Runs the separate actionOnUnChose list, so choose and unchoose effects are configured
        // independently.
        for (int i = 0; i < actionOnUnChose.Count; i++)
            actionOnUnChose[i].Action(user);
    }
}
