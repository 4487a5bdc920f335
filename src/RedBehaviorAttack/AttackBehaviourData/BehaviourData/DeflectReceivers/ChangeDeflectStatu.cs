/*
 * Game action that sets whether the caller's deflect behavior is active. It applies the change
 * immediately when timeDelay is exactly 0, and otherwise through MagicUtility.RunAfter after that
 * delay. The controller is looked up on the caller's root at the moment the change is applied.
 */
using Magic.Helpers;
using UnityEngine;

public class ChangeDeflectStatu : GameAction
{
    public float timeDelay = 0;
    public bool newStatu;
    public override void Action(MonoBehaviour actionCaller)
    {
        if (timeDelay == 0)
        {
            ChangeStatu(actionCaller);
            return;
        }

        MagicUtility.RunAfter(() =>
        {
            ChangeStatu(actionCaller);
        }, timeDelay);
    }

    private void ChangeStatu(MonoBehaviour actionCaller)
    {
        DeflectProjectileBehavior d = null;
        if (actionCaller.transform.root.GetComponent<MagicCustomController>().TryGetSpecificBehavior(out d))
        {
            d.isDeflectActive = newStatu;
        }
    }
}
