/*
 * Raises a controller's max life by a fixed amount when it has a GenericControllerHealthManager; a
 * controller without one is left unchanged.
 */
using UnityEngine;

public class AddMaxLifeAction : PlayerDataAction, IGameActionWithValue
{
    [Tooltip("Amouut of life to add to maximum life point of the controller.")]
    public float increaseAmount = 5;

    public override void Apply(MagicCustomController controller)
    {
        if (controller.TryGetSpecificBehavior(out GenericControllerHealthManager healthManager))
        {
            healthManager.IncreaseMaxLife(increaseAmount);
        }
    }

    public string GetValueAsString()
    {
        return increaseAmount.ToString();
    }
}
