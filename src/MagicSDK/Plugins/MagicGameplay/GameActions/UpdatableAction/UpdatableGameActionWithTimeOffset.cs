/// <summary>
/// Pairs an updatable action with a time offset for serialization.
/// </summary>
[System.Serializable]
public class UpdatableGameActionWithTimeOffset
{
    public float timeOffset;
    public UpdatableGameAction assetReference;
}
