/*
 * Looks up an object by name under the caller's parent and sets it active or inactive. When both
 * flags are set, deactivation runs last and wins, and a missing object is ignored.
 */
using UnityEngine;

public class ActivateDeactivateGameObjectsGameAction : GameAction
{
    public bool activate = false;
    public bool deactivate = false;
    public string gameObjectName;

    public override void Action(MonoBehaviour actionCaller)
    {
        Transform childToActivate = actionCaller.transform.parent.Find(gameObjectName);

        if(childToActivate != null)
        {
            if(activate)
                childToActivate.gameObject.SetActive(true);
            if (deactivate)
                childToActivate.gameObject.SetActive(false);
        }
    }
}
