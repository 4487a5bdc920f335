/*
 * Game action that adds a configured global data modifier to the singleton manager or, when
 * removeInstead is set, removes it.
 */
using UnityEngine;
[GameActionInfo(group = "Global Data", type = GameActionInfo.Type.Action)]
public class AddRemoveGlobalDataModifierStatuAction : GameAction
{
    public bool removeInstead;
    public GlobalDataModifier modifier;
    public override void Action(MonoBehaviour actionCaller)
    {
        if(removeInstead)
            SingletonMagic<GlobalDataModifierManager>.singleton.RemoveModifier(modifier);
        else
            SingletonMagic<GlobalDataModifierManager>.singleton.AddModifier(modifier);
    }
}
