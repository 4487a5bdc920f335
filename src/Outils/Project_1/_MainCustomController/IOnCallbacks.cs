// The calls that a MagicCustomController hands to its behaviors
public interface IOnAwake
{
    /// <summary>
    /// None of these method names match a Unity message such as Awake, Start, OnEnable or Update,
    /// so Unity does not invoke them itself; they run only when called through the interface.
    /// </summary>
    void OnAwake();
}

public interface IOnStart
{
    void OnStart();
}

public interface IOnEnable
{
    void OnEnableBehavior();
}

public interface IOnDisable
{
    void OnDisableBehavior();
}

public interface IOnDestroy
{
    void OnDestroyBehavior();
}

public interface IOnUpdate
{
    void OnUpdate();
}

public interface IOnLateUpdate
{
    void OnLateUpdate();
}

public interface IOnFixedUpdate
{
    void OnFixedUpdate();
}
