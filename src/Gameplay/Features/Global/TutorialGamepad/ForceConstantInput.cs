/*
 * Sets each listed input type to true on the linked input handler on every update. The handler is
 * found under the controller when it is not assigned.
 */
using UnityEngine;

public class ForceConstantInput : MagicBehavior, IOnUpdate
{
    [GameplayInputName]
    public int[] inputToSet;

    public GenericInputHandler input;

    public void OnUpdate()
    {
        for (int i = 0; i < inputToSet.Length; i++)
        {
            input.SetInputValue(inputToSet[i], true);
        }
    }
    protected override void LinkAllDependencies()
    {
        if (input == null)
        {
            input = controller.GetComponentInChildren<GenericInputHandler>();
        }
    }
}
