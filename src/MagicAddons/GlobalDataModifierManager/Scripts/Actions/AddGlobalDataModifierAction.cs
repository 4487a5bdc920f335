/*
 * Game action that adds a configured global data modifier to the singleton manager. When unique is
 * set and the manager already holds the modifier, it is skipped. Nothing happens when no manager
 * exists.
 */
using UnityEngine;
[GameActionInfo(group = "Global Data", type = GameActionInfo.Type.Action)]
public class AddGlobalDataModifierAction : GameAction,IGameActionWithValue
{
    public GlobalDataModifier modifier;
    public bool unique;
    public override void Action(MonoBehaviour actionCaller) {
        if(SingletonMagic<GlobalDataModifierManager>.singleton)
        {
            if (unique)
            {
                if (SingletonMagic<GlobalDataModifierManager>.singleton.CurrentModifiers.Contains(modifier))
                    return;
            }
            
            SingletonMagic<GlobalDataModifierManager>.singleton.AddModifier(modifier);
        }
    }

    public string GetValueAsString() {
        // Delegates to the modifier, which formats its first numeric variable modifier.
        return modifier.GetValueAsString();
    }
}
