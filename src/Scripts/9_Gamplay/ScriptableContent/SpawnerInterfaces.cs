// Objects of a room that get their spawn ID from the room layout
public interface IDynamicSpawner
{
}

public interface IDynamicReferenceHolder
{
    void SetIDAndRefresh(int newID);
}

public interface ICategoryAccessor
{
    int GetCategory();
}
