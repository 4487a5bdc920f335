/*
 * Runs game actions when the linked movement component's velocity switches between zero and
 * nonzero. OnEnable starts whichever updatable group matches the current state. On a change,
 * OnUpdate stops the old group, executes the one-shot start or stop list, then starts the other
 * group. OnDisable stops both groups. IsInMovement reads move, so it must be set whenever OnEnable
 * or OnUpdate run; LinkAllDependencies fills it from the controller hierarchy when it is
 * unassigned.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MagicCustomController))]
public class OnMovementActionBehavior : MagicBehavior, IOnUpdate
{
    public BaseControllerMovement move; 
        
    public List<GameAction> onStartMovementActions = new List<GameAction>(); 
    public List<GameAction> onStopMovementActions = new List<GameAction>(); 
        
    public UpdatableGameActionGroup onImmobileUpdatableActions = new UpdatableGameActionGroup(); 
    public UpdatableGameActionGroup onMovementUpdatableActions = new UpdatableGameActionGroup(); 
        
    /// <summary>
    /// State of the previous frame. OnEnable seeds it so the first update compares against the
    /// state whose group was just started.
    /// </summary>
    private bool wasInMovementLastFrame;
        
    private void OnEnable()
    {
        wasInMovementLastFrame = IsInMovement();
        
        if (wasInMovementLastFrame)
        {
            onMovementUpdatableActions.StartAll(this);
        }
        else
        {
            onImmobileUpdatableActions.StartAll(this); 
        }
    }
        
    private void OnDisable()
    {
        onImmobileUpdatableActions?.StopAll(this); 
        onMovementUpdatableActions?.StopAll(this);
    }

    public void OnUpdate()
    {
        CheckActions();
        // Stored after CheckActions so that the check compares this frame with the previous one
        // and not with itself.
        wasInMovementLastFrame = IsInMovement();
    }
        
    private bool IsInMovement()
    {
        // Exact comparison: any nonzero component, however small, counts as moving.
        return move.Velocity != Vector2.zero;
    }
        
    private void CheckActions(bool force = false)
    {
        bool isInMovement = IsInMovement();
            
        // With force set, the transition away from the previous state runs even without a change;
        // for example, moving last frame plus force runs the stop sequence while still moving.
        if (wasInMovementLastFrame && (!isInMovement || force))
        {
            onMovementUpdatableActions?.StopAll(this);  
                
            onStopMovementActions?.Execute(this, null);      
                
            onImmobileUpdatableActions?.StartAll(this);
        }
        else if (!wasInMovementLastFrame && (isInMovement || force))
        {
            onImmobileUpdatableActions?.StopAll(this); 
                
            onStartMovementActions?.Execute(this, null);      
                
            onMovementUpdatableActions?.StartAll(this); 
        }
    }
    
    protected override void LinkAllDependencies()
    {
        // An already assigned move is kept; otherwise the first BaseControllerMovement under the
        // root of the controller's hierarchy is used.
        if (move == null)
            move = controller.transform.root.GetComponentInChildren<BaseControllerMovement>();
    }
}
