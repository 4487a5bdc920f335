// A GameData that the save database finds back by its guid
public interface IDatabaseSaved
{
    string GetGuid();
}
