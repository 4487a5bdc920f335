/*
 * Game action that removes its modifier from the manager's current list when a manager exists; the
 * permanent list is left unchanged.
 */
using UnityEngine;
using static GlobalDataModifier;

public class RemoveGlobalDataModifierAction : GameAction, IGameActionWithValue {
    public GlobalDataModifier modifier;

    public override void Action (MonoBehaviour actionCaller) {
        if (SingletonMagic<GlobalDataModifierManager>.singleton) SingletonMagic<GlobalDataModifierManager>.singleton.RemoveModifier(modifier);
    }

    public string GetValueAsString () {
        return modifier.GetValueAsString();
    }
}
