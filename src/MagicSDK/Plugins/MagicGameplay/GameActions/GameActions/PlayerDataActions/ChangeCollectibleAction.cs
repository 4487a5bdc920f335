/*
 * Adds to or spends a collectible count in the shared PlayerData instance, always passing 0 as the
 * first argument. The controller passed to Apply is not used.
 */
using UnityEngine;

public class ChangeCollectibleAction : PlayerDataAction, IGameActionWithValue
{
    public ChangeType changeType = ChangeType.Add;
    [Collectible] public int collectibleType = 0;
    public int value = 0;

    public override void Apply(MagicCustomController controller)
    {
        switch (changeType)
        {
            case ChangeType.Add:
                PlayerData.instance.IncrementCollectibleCount(0, collectibleType, value);
                break;

            case ChangeType.Remove:
                PlayerData.instance.SpendCollectible(0, collectibleType, value);
                break;
        }
    }

    public string GetValueAsString()
    {
        // Signed for display: Remove with value 3 gives "-3".
        return ((changeType == ChangeType.Add ? 1 : -1) * value).ToString();
    }

    public enum ChangeType
    {
        Add,
        Remove
    }
}
