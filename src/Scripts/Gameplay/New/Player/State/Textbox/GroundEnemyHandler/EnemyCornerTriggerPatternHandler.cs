/*
 * Detects a corner-trigger cell in front of a ground enemy each physics step and starts a climb
 * towards it. Starting picks a target just inside the cell's lower corner on the side the enemy
 * faces, turns off the main physics collider and inertia, replaces gravity with a zero modifier,
 * and enters GrabCorner. FixedCornerTriggerHandling then steers towards the target at
 * toCornerSpeed until the climb ends. StopCornerTriggerHandling restores collider, gravity and
 * inertia and returns to Combat or Roaming depending on player detection.
 */
using System.Linq;
using Magic.Core;
using UnityEngine;

public class EnemyCornerTriggerPatternHandler : MagicBehavior, IOnFixedUpdate, IOnDisable
{
   public PatternDetector patternDetector;
   public BaseControllerMovement mov;
   public UturnHandler uturn;
   public GenericGravityHandler grav;
   public Magic.StateMachine.StateMachine stateMachine;
   public IkManager IkManager;
   public PlayerDetectorBehavior playerD;
   private Vector2Int cell;
   /// <summary>
   /// Vector2.zero means no climb is in progress.
   /// </summary>
   public Vector2 CurrentTarget;
   private Vector2 lastMove;
   private GenericGravityHandler.GravityModifier gravityModifier;
   private float baseDir;
   public CustomFlagToData allData = new CustomFlagToData();
   [System.Serializable]
   public class Couple : FlagDataCouple<CornerTrigger_Data> { }
   [System.Serializable]
   public class CustomFlagToData : FlagToDataList<CornerTrigger_Data , Couple>{ }

   protected override void LinkAllDependencies()
   {
      if (patternDetector == null)
      {
         patternDetector = controller.GetComponentInChildren<PatternDetector>();
      }
      if (mov == null)
      {
         mov = controller.GetComponentInChildren<BaseControllerMovement>();
      }
      if (uturn == null)
      {
         uturn = controller.GetComponentInChildren<UturnHandler>();
      }
      if (grav == null)
      {
         grav = controller.GetComponentInChildren<GenericGravityHandler>();
      }
      if (stateMachine == null)
      {
         stateMachine = controller.GetComponentInChildren<Magic.StateMachine.StateMachine>();
      }
      if (IkManager == null)
      {
          IkManager = controller.GetComponentInChildren<IkManager>();
      }
      if (playerD == null)
      {
         playerD = controller.GetComponentInChildren<PlayerDetectorBehavior>();
      }
   }
      /// <summary>
      /// The move is toCornerSpeed along the direction to the target, e.g. toTarget (3,4) at speed
      /// 5 gives (3,4). Horizontal motion is dropped when the target lies opposite baseDir, and
      /// downward motion is always clamped to zero.
      /// </summary>
      public void FixedCornerTriggerHandling()
      {
       if (this.CurrentTarget != Vector2.zero)
       {
           Vector2 toTarget = this.CurrentTarget - (Vector2)this.mov.GetPosition();
           Debug.DrawRay(this.CurrentTarget, Vector2.up * 3f, Color.red);
           // The climb ends when the target is within minDistTarget, is no longer above, or a
           // bumper acts while the last move was not going right; the previous step's movement is
           // still applied on this final step.
           if (toTarget.sqrMagnitude < (allData.CurrentData.minDistTarget*allData.CurrentData.minDistTarget) || toTarget.y <= 0 || (lastMove.x <= 0 && mov.IsUnderBumperInfluence))
           {
               this.StopCornerTriggerHandling();
               mov.AddMovement(lastMove);
               return;
           }
           this.lastMove = toTarget.normalized * allData.CurrentData.toCornerSpeed;
           lastMove.x = Mathf.Sign(toTarget.x) != baseDir ? 0 : lastMove.x;
           lastMove.y = Mathf.Max(lastMove.y, 0);
           this.mov.AddMovement(this.lastMove);
           // A fully clamped move means no progress is possible, so the climb ends.
           if (this.lastMove == Vector2.zero)
           {
               this.StopCornerTriggerHandling();
           }
       }
      }

    public void OnFixedUpdate()
    {
        if (patternDetector.HasSimpleCornerTriggerInFront(out cell, 1))
        {
            StartCornerTrigger(cell);
        }
    }

    public bool StartCornerTrigger(Vector2Int target)
    {
     if ((Vector2)target == this.CurrentTarget)
     {
      return false;
     }
     // No new climb starts while GrabCorner is already active.
     if (this.stateMachine && this.stateMachine.IsStateActive("GrabCorner"))
     {
      return false;
     }
     // Facing right aims 0.25 inside the cell's lower-left corner, facing left 0.25 inside its
     // lower-right corner.
     if (uturn.GetSpriteDirection() > 0)
     {
         this.CurrentTarget = this.patternDetector.room.myRoom.CellToWorld(target, TextAnchor.LowerLeft);
         this.CurrentTarget.x += 0.25f;
     }    
     else
     {
         this.CurrentTarget = this.patternDetector.room.myRoom.CellToWorld(target, TextAnchor.LowerRight);
         this.CurrentTarget.x -= 0.25f;
     }
     mov.MainPhysicColComp.enabled = false;
     mov.IntertiaActive = false;
     // Downward velocity is cleared while upward velocity is kept.
     mov.Velocity = new Vector2(mov.Velocity.x, Mathf.Max(0,mov.Velocity.y));
     // Any previous modifier is removed before the zero modifier is added, so modifiers do not
     // stack across restarts.
     grav.RemoveGravityModifier(gravityModifier);
     grav.RemoveAllNoGrav();
     this.gravityModifier = grav.AddGravityModifier(0);
     // baseDir is +1 or -1, from the mover towards the cell center; Mathf.Sign returns 1 for an
     // exact match.
     this.baseDir = Mathf.Sign(this.patternDetector.room.myRoom.CellToWorld(target, TextAnchor.MiddleCenter).x - this.mov.GetPosition().x);
     if (this.stateMachine)
     {
      this.stateMachine.TransitionTo("GrabCorner", null, false);
     }
     return true;
    }

      /// <summary>
      /// Called both when the climb finishes and from outside; the state only changes if GrabCorner
      /// is still active.
      /// </summary>
      public void StopCornerTriggerHandling()
      {
       this.CurrentTarget = Vector2.zero;
       this.mov.MainPhysicColComp.enabled = true;
       this.grav.RemoveGravityModifier(0);
       this.grav.RemoveAllNoGrav();
       this.grav.RemoveGravityModifier(this.gravityModifier);
       this.gravityModifier = null;
       this.mov.IntertiaActive = true;
       if (this.stateMachine && this.stateMachine.IsStateActive("GrabCorner"))
       {
        if (this.playerD.CurrentState == PlayerDetectorBehavior.State.AtLeastOne)
        {
         this.stateMachine.TransitionTo("Combat", null, false);
        }
        else
        {
         this.stateMachine.TransitionTo("Roaming", null, false);
        }
       }
      }

      /// <summary>
      /// Re-enables the main collider so a disable in the middle of a climb does not leave it off.
      /// </summary>
      public void OnDisableBehavior()
      {
       this.mov.MainPhysicColComp.enabled = true;
      }
   }
