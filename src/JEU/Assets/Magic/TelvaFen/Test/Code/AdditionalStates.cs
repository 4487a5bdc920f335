/*
 * Components that group extra state-machine states with their parent and own tags.
 */
using Magic.StateMachine;
using UnityEngine;

public class AdditionalStates : MonoBehaviour
{
    public StateHolder[] allNewStates;
}

public class StateHolder : MonoBehaviour
{
    [StateName]
    public string parentTag;
    [StateName]
    public string myTag;
    [StateName]
    public string[] additionnalTags;

    /// <summary>
    /// Base holders supply no state; subclasses override this to build one.
    /// </summary>
    public virtual State GetState()
    {
        return null;
    }
}
