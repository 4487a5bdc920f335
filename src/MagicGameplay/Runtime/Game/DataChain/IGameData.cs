// Data of a behavior, as a ScriptableObject or an Odin one
public interface IGameData
{
    UnityEngine.Object Me();
}
