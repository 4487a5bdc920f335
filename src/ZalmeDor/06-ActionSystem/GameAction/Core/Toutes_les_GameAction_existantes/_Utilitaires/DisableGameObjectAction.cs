/*
 * Activates or deactivates one GameObject through SetActive(!disable). The target is found either
 * by name or as the caller's own controller object, and nothing happens when no target is found.
 */
using System;
using UnityEngine;

[Serializable]
/// <summary>
/// Active ou désactive un gameObject
/// </summary>
public class DisableGameObjectAction : GameAction
{
    public enum DisableType
    {
        ByName,
        Self
    }
    public DisableType type;
    public string gameObjectName;
    public bool disable = true;

    public override void Action(MonoBehaviour actionCaller)
    {
        GameObject targetGameObject = null;

        switch (type)
        {
            case DisableType.ByName:
                if (targetGameObject == null)
                    targetGameObject = GameObject.Find(this.gameObjectName);
                if (targetGameObject == null)
                {
                    // FindObjectsOfTypeAll also returns inactive objects and assets.
                    // scene.IsValid() keeps only scene instances, and the first match wins when
                    // names repeat.
                    foreach (GameObject candidate in Resources.FindObjectsOfTypeAll<GameObject>())
                    {
                        if (candidate.name == this.gameObjectName && candidate.scene.IsValid())
                        {
                            targetGameObject = candidate;
                            break;
                        }
                    }
                }
                break;
            // Self and any unknown value use the nearest MagicCustomController in the parent
            // chain, else the caller's own GameObject. A null caller leaves no target.
            case DisableType.Self:
            default:
                if (targetGameObject == null && actionCaller)
                {
                    MagicCustomController actionCallerController = actionCaller.GetComponentInParent<MagicCustomController>();
                    if (actionCallerController)
                        targetGameObject = actionCallerController.gameObject;
                    else 
                        targetGameObject = actionCaller.gameObject;
                }
                break;
        }
        if (targetGameObject)
            targetGameObject.SetActive(!disable);
    }
}
