using UnityEngine;

[System.Serializable]
public class GameActionIfFlag 
{
    public GameAction action;
    public Flag neededFlag;

    /// <summary> Only do if the controller contains a specific flag (needs a certain power) </summary>
    public void DoIfPossible (MagicCustomController controller, MonoBehaviour doOn) 
    {
        if (action && controller)
        {
            // No neededFlag means no requirement. A missing action or controller does nothing.
            if (neededFlag == null || controller.ContainsFlag(neededFlag))
            {
                action.Action(doOn);
            }
        }
    }
}
