using UnityEngine;

/// <summary>
/// Plays an animation on the linked controller on a timeline signal.
/// </summary>
public class TimelinePlayAnimSignal : MonoBehaviour, INeedLinkFromSpawner
{
    public MagicCustomController controller;

    public void Link(GameObject target)
    {
        controller = target.GetComponent<MagicCustomController>();
    }

    /// <summary>
    /// Does nothing when no controller is linked or it has no ControllerAnimation.
    /// </summary>
    public void Play(string name)
    {
        if (controller)
        {
            ControllerAnimation anim = null;
            if (controller.TryGetSpecificBehavior<ControllerAnimation>(ref anim))
            {
                anim.PlayAnim(name);
            }
        }
    }    
}
