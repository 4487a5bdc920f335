/*
 * Adds an amount of one collectible type to player data for index 0, or spends it from there. It
 * can also format that amount with a sign for display.
 */
using UnityEngine;

public class AddCollectibleGameAction : GameAction,IGameActionWithValue
{
    public enum ChangeType
    {
        Add,
        Remove
    }

    public ChangeType changeType;
    [Collectible] public int collectibleType;
    public int value;
    public override void Action (MonoBehaviour actionCaller)
    {
        switch (changeType)
        {
            case ChangeType.Add:
                PlayerData.instance.IncrementCollectibleCount(0,collectibleType, value);
                break;

            case ChangeType.Remove:
                PlayerData.instance.SpendCollectible(0,collectibleType, value);
                break;
        }
    }

    public string GetValueAsString()
    {
        // Positive values get a "+" prefix, e.g. 5 gives "+5"; -3 gives "-3" from ToString, and 0
        // gives "0".
        return (value > 0 ? "+" : "") + value.ToString();
    }
}
