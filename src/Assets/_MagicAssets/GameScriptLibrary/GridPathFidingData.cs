/// <summary>
/// Search settings: how often it reruns, whether it runs, and the flying and wall-climbing rules.
/// </summary>
public class GridPathFidingData : GameData
{
    public float computeEvery = 0.5f;
    public bool doUpdate;
    public bool canFly;
    public bool canClimbWalls;
}
