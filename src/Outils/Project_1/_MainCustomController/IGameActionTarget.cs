using UnityEngine;

// A behavior that gives game actions the point they aim at
public interface IGameActionTarget : IBehaviorInterface
{
    Transform GetTarget();
}
