using UnityEngine;

/// <summary>
/// Runs a list of game actions on a timeline signal.
/// </summary>
public class TimelineGameActions : MonoBehaviour
{
    public GameAction[] toDo;

    public void DoActions()
    {
        for (int i = 0; i < toDo.Length; i++)
        {
            // Null entries are skipped. The others run in array order with this component as the
            // argument.
            toDo[i]?.Action(this);
        }
    }
}
