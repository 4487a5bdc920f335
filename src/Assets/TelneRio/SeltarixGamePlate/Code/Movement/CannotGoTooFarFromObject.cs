/*
 * Keeps a controller within a radius of a linked Transform, and optionally inside its current
 * room, by rewriting each frame's planned move. OnEnableBehavior hooks Check onto the movement
 * component's pre-move event and OnDisableBehavior unhooks it, so Check edits nextMove by
 * reference before the move is applied. Components left unset in the inspector are looked up under
 * the controller in LinkAllDependencies.
 */
using UnityEngine;

public class CannotGoTooFarFromObject : MagicBehavior, IOnEnable, IOnDisable
{
    #region Public Variables

    /// <summary>
    /// Zero or less skips every check in Check, including the room rule.
    /// </summary>
    public float maxDistanceFromLinkedObject = 5f;
    public bool canChangeRoom = true;
    public BaseControllerMovement move;
    public Transform cannotGoTooFarFrom;
    #endregion Public Variables

    #region Private Variables

    /// <summary>
    /// Its myRoom is compared with the room at the target point; if no detector is found, the room
    /// rule is skipped.
    /// </summary>
    public RoomChangeDetector  roomC;
    #endregion Private Variables

    #region Methods

    protected override void LinkAllDependencies()
    {
        if (move == null)
        {
            move = controller.GetComponentInChildren<BaseControllerMovement>();
        }
        if (roomC == null)
        {
            roomC = controller.GetComponentInChildren< RoomChangeDetector > ();
        }
    }
    public void Check( ref Vector2 nextMove)
    {
        if (cannotGoTooFarFrom && maxDistanceFromLinkedObject > 0.0f)
        {
            // An inactive anchor clears the link, so enforcement stops until a new Transform is
            // assigned.
            if (!cannotGoTooFarFrom.gameObject.activeInHierarchy)
            {
                cannotGoTooFarFrom = null;
                return;
            }

            //Pour pas bug sur duna ou autres gestion de trigger, ici on calcul la nouvelle position pour simuler le déplacement

            Vector3 tmp = (Vector2)move.GetPosition() + nextMove;

            //Ps très performent mais vu qu'il n'ya le faire qu'ici j'en fait un nouveau nomalized := racine carré en 1 fois
            Vector2 dir = move.GetPosition() + (tmp - move.GetPosition()).normalized * 0.1f - cannotGoTooFarFrom.position;    //Use 0.1 as offset because the player may cling on a wall that would not allow him to leave its room

            // The room rule runs first and returns, so the distance clamp is skipped whenever the
            // target lies in another room.
            if (ChangeRoomCase(tmp))
            {
                Vector2 newPos;
                var posDir = cannotGoTooFarFrom.position - move.GetPosition();
                Vector2 bound = move.GetPosition() + (Vector3)posDir.normalized * 1f;
                newPos = bound;

                // Only when the planned move and the one-unit step toward the anchor point the
                // same way is the move turned toward that step with its length kept; otherwise
                // nextMove is left unchanged.
                if (Vector2.Dot((Vector2)(tmp - move.GetControllerCenter()), newPos - (Vector2)move.GetTransformPosition()) > 0)
                {
                    
                    tmp = newPos;
                    nextMove = (tmp - move.GetControllerCenter()).normalized * (nextMove.magnitude);
                }
               
               
                return;
            }



            // Example: anchor (0,0), max 5, position (4.95,0), nextMove (1,0): dir is (5.05,0),
            // over 25 squared, tmp (5.95,0) is pulled back to (5,0), giving nextMove (0.05,0).
            if (dir.sqrMagnitude > maxDistanceFromLinkedObject * maxDistanceFromLinkedObject)
            {
                float xF = cannotGoTooFarFrom.position.x + (maxDistanceFromLinkedObject) * ((tmp.x - cannotGoTooFarFrom.position.x) / (Mathf.Sqrt(Mathf.Pow(tmp.x - cannotGoTooFarFrom.position.x, 2) + Mathf.Pow(tmp.y - cannotGoTooFarFrom.position.y, 2))));
                float yF = cannotGoTooFarFrom.position.y + (maxDistanceFromLinkedObject) * ((tmp.y - cannotGoTooFarFrom.position.y) / (Mathf.Sqrt(Mathf.Pow(tmp.x - cannotGoTooFarFrom.position.x, 2) + Mathf.Pow(tmp.y - cannotGoTooFarFrom.position.y, 2))));
                Vector2 res = new Vector2(xF, yF);

                float currMag = nextMove.magnitude;
                nextMove = res - (Vector2)move.GetPosition();

                // Projecting onto the circle must not lengthen the move, so its length is capped
                // at the original one.
                if (nextMove.magnitude > currMag)
                {
                    nextMove = nextMove.normalized * currMag;
                }
            }
        }
    }

    private bool ChangeRoomCase(Vector3 targetPos)
    {
        return !canChangeRoom && roomC && Magic.RoomEditor.RoomHandler.GetRoomFromPosition(targetPos) != roomC.myRoom;
    }


  
    public void OnDisableBehavior()
    {
        move.ToDoBeforeApplyCurrentFrameMove -= Check;
    }

   

    public void OnEnableBehavior()
    {
        move.ToDoBeforeApplyCurrentFrameMove += Check;
    }

    
    #endregion Methods
}
