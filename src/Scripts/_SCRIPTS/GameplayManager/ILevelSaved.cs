// A component of the level whose state is saved with the level
public interface ILevelSaved
{
    SaveIdentifierHolder.GPESaveData FillSavableData();
    void ApplySavableData(SaveIdentifierHolder.GPESaveData data);
}
