// Something that drops its loot when told
public interface ILootable
{
    void DoLoot();
}
