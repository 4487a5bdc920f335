/*
 * Sends a character that enters this trigger toward cornerTarget, through the CornerTriggerHandler
 * behavior on its root MagicCustomController, when that behavior accepts the target and direction.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;

public class CornerTrigger : MonoBehaviour
{
    [Header("Corner behavior")]
    public Transform cornerTarget;
    public float directionSign = 1;
    [Tooltip("If set to true, directionSign will be reversed if scale is negative")]
    public bool reverseSignOnStartIfNegativScale = true;
    public List<string> acceptedTags = new List<string>() { "Player" };
    // Start is called before the first frame update
    void Start()
    {
        // Runs once, so a scale flipped later is not reflected; e.g. a lossyScale.x of -1 turns a
        // sign of 1 into -1.
        if (reverseSignOnStartIfNegativScale)
        {
            if (transform.lossyScale.x < 0)
            {
                directionSign *= -1;
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D coll)
    {
        // Only the entering collider's own Unity tag is checked.
        if (acceptedTags.ContainsCustom(coll.tag))
        {
            AddPlayer(coll);
        }
    }

    public void AddPlayer(Collider2D coll)
    {
        var mainController = coll.transform.root.GetComponent<MagicCustomController>();
        if (mainController)
        {
            // directionSign is used only for the start check; the handling itself always uses
            // GoToTarget with the Nothing corner type.
            if (mainController.TryGetSpecificBehavior(out CornerTriggerHandler behavior) && behavior.CanStartCornerTriggerHandling(cornerTarget.position, directionSign))
            {
                behavior.StartCornerTriggerHandling(cornerTarget.position, CornerTriggerHandler.BehaviorType.GoToTarget, CornerTriggerHandler.CornerTriggerType.Nothing);
            }
        }
    }
}
