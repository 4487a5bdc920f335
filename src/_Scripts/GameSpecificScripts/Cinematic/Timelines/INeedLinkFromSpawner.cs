using UnityEngine;

// A scene object told of what a spawner has just spawned
public interface INeedLinkFromSpawner
{
    void Link(GameObject target);
}
