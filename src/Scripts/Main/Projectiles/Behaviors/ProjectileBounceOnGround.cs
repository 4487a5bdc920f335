/*
 * Makes a projectile bounce on contact, either by changing its travel direction or by pushing it
 * away from the surface, depending on the current data profile. OnCollisionEnter2D filters each
 * hit and passes the first contact to HandleDirections. HandleDirections reflects or randomizes
 * the direction, or calls ContactWithWall, then runs the rebound actions and briefly blocks
 * destruction. When a recheck delay is set, CheckIfShouldReflectAgain or CheckIfShouldBounceAgain
 * later reads the Ground-layer contacts again and bounces once more if still touching. lastTime,
 * the contact buffer and the single ground-curve coroutine are the state these paths share.
 */
using System.Collections;
using System.Collections.Generic;
using DamageNumbersPro;
using Magic;
using Magic.Belt;
using Magic.Helpers;
using Magic.LevelLightning.PowderControllers;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class ProjectileBounceOnGround : MagicBehavior
{
    /// <summary>
    /// Reflect mirrors the direction about the contact normal. Random rotates it by up to
    /// angleRangeRandom either way. ReflectAndRandom does both. ConstantForce pushes the projectile
    /// off the surface through ContactWithWall.
    /// </summary>
    public enum ChangeDirectionType { Reflect, Random, ReflectAndRandom, ConstantForce }

    [System.Serializable]
    public class CustomFlagToData : FlagToDataList<ProjectileBounceOnGroundData, Couple> { }
    
    [System.Serializable]
    public class Couple : FlagDataCouple<ProjectileBounceOnGroundData> { }

    /// <summary>
    /// Every method reads allData.CurrentData at the moment it runs, so switching the selected
    /// profile affects the next bounce.
    /// </summary>
    public CustomFlagToData allData = new CustomFlagToData();
    
    public MagicBehavior toChange;

    /// <summary>
    /// Recast on every access, so reassigning toChange takes effect at once.
    /// </summary>
    private IDirectionChanger DirectionChanger => toChange as IDirectionChanger;

    public ProjectileDestroyBehavior destroy;
    public ProjectileBehavior projBehavior;

    public PhysicControllerMovement physMove;

    /// <summary>
    /// Looked up lazily through controller.TryGetSpecificBehavior, then reused; the direct push
    /// from a contact goes to physC, while the curve-driven ground push goes to physMove.
    /// </summary>
    private PhysicControllerMovement physC;

    private ContactFilter2D filter;
    
    /// <summary>
    /// Shared by both recheck methods and HandleDirections; with has2contact, HandleDirections
    /// reads index 1 from the fill made by CheckIfShouldReflectAgain.
    /// </summary>
    List<ContactPoint2D> contactBuffer = new List<ContactPoint2D>();

    /// <summary>
    /// Time of the last handled bounce; it lets a second collision in the same frame through and
    /// picks the mode used by a reflect recheck.
    /// </summary>
    private float lastTime;

    /// <summary>
    /// At most one ground-curve coroutine is tracked; a new ground contact stops the previous one
    /// before starting its own.
    /// </summary>
    private Coroutine currentGroundReboundCoroutine;

    private void OnDisable()
    {
        if (currentGroundReboundCoroutine != null)
        {
            // The coroutine belongs to the shared handler object, not to this one, so it has to be
            // stopped explicitly here.
            CoroutineHandler.singleton.StopCoroutine(currentGroundReboundCoroutine);
            currentGroundReboundCoroutine = null;
        }
    }

    protected override void LinkAllDependencies()
    {
        if (toChange == null)
        {
            // Finds the interface among the controller's children and keeps it only if that
            // component is also a MagicBehavior.
            toChange =  controller.GetComponentInChildren<IDirectionChanger>() as MagicBehavior;
        }
        if (destroy == null)
        {
            destroy = controller.GetComponentInChildren<ProjectileDestroyBehavior>();
        }
        if (projBehavior == null)
        {
            projBehavior = controller.GetComponentInChildren<ProjectileBehavior>();
        }
        if (physMove == null)
        {
            physMove = controller.GetComponentInChildren<PhysicControllerMovement>();
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Hits on this object's own collider always continue; hits through a child collider
        // continue only if a bounce was already handled in this same frame.
        if(collision.otherCollider.transform != transform && lastTime != Time.time) return;
        
        // Surfaces tagged OneWay are skipped when the relative velocity's y is zero or below.
        if(collision.collider.transform.CompareTag("OneWay") && collision.relativeVelocity.y <= 0)
            return;
        
        // Unless the profile says otherwise, collider pairs set to ignore each other in Physics2D
        // are skipped.
        if (!allData.CurrentData.applyEvenOnIgnoredCol && Physics2D.GetIgnoreCollision(collision.otherCollider, collision.collider))
        {
            return;
        }
        
        HandleDirections(collision.contacts[0], allData.CurrentData.changeDirectionType);
    }

    void HandleDirections(ContactPoint2D contact, ChangeDirectionType changeDirectionTypeParm, bool has2contact = false)
    {
        // When inactive, nothing changes: not the direction, lastTime, the rebound actions or the
        // destroy protection.
        if (!allData.CurrentData.active.GetValue(controller))
        {
            return;
        }
        
        // Stamped before any direction change, so rechecks and collisions later in the same frame
        // can see that a bounce just happened.
        lastTime = Time.time;
        Vector2 dir = DirectionChanger.GetDirection();

        switch (changeDirectionTypeParm)
        {
            case ChangeDirectionType.Reflect:
                // With two contacts, the direction is reflected about their averaged normal. For
                // example, floor (0,1) plus wall (-1,0) gives about (-0.71,0.71), so direction
                // (1,-1) becomes (-1,1) and a corner hit sends the projectile straight back.
                if (has2contact)
                {
                    dir = Vector2.Reflect(dir, (contact.normal + contactBuffer[1].normal).normalized);
                }
                else
                {
                    dir = Vector2.Reflect(dir, contact.normal);
                }

                ChangeDirectionOnDirectionChanger(dir);
                
                // A positive delay schedules a recheck, which can call HandleDirections again and
                // so keep chaining rechecks while the contact lasts.
                if (allData.CurrentData.checkAfterWhileIfStillColliding > 0)
                {
                    MagicUtility.RunAfter(CheckIfShouldReflectAgain, allData.CurrentData.checkAfterWhileIfStillColliding);
                }
                
                break;
            
            case ChangeDirectionType.Random:
                // Keeps the speed and changes only the angle, by a uniform offset between minus
                // and plus angleRangeRandom; a range of 0 keeps the direction as it was.
                float mag = dir.magnitude;
                dir = MagicGeometry.Vector2FromAngle(MagicGeometry.AngleFromVector2(dir, true) + 
                                                     Random.Range(-allData.CurrentData.angleRangeRandom, 
                                                         allData.CurrentData.angleRangeRandom)) * mag;
                ChangeDirectionOnDirectionChanger(dir);
                break;
            
            case ChangeDirectionType.ReflectAndRandom:
                mag = dir.magnitude;
                // Reflecting keeps the length, and mag is reapplied after the random rotation,
                // just as in the Random case.
                dir = Vector2.Reflect(dir, contact.normal);
                dir = MagicGeometry.Vector2FromAngle(MagicGeometry.AngleFromVector2(dir, true) + 
                                                     Random.Range(-allData.CurrentData.angleRangeRandom, 
                                                         allData.CurrentData.angleRangeRandom)) * mag;
                ChangeDirectionOnDirectionChanger(dir);
                break;
            
            case ChangeDirectionType.ConstantForce:
                // No direction change is made here; ContactWithWall decides whether to flip the
                // direction and how to push.
                ContactWithWall(contact.normal, dir);
                break;
        }

        foreach (var toDo in allData.CurrentData.toDoOnRebound)
        {
            toDo.Action(this);
        }

        // Sets CannotBeDestroyedDuring to the profile's window after each bounce; with 0, the
        // existing value is left alone.
        if (destroy && allData.CurrentData.ignoreDestroyProjAfterBounce > 0)
        {
            destroy.CannotBeDestroyedDuring = allData.CurrentData.ignoreDestroyProjAfterBounce;
        }
    }

    /// <summary>
    /// Takes a Vector3 so Vector2 callers convert implicitly; the scale check runs even without a
    /// direction changer, so projBehavior must be set.
    /// </summary>
    void ChangeDirectionOnDirectionChanger(Vector3 newDir)
    {
        if (DirectionChanger != null)
        {
            DirectionChanger.ChangeDirection(newDir);
        }

        projBehavior.CheckScale(newDir.normalized);
    }

    /// <summary>
    /// Priority is wall override first, then curves, then constants. Time is read only by the
    /// curves; for example, time 0.5 on the default flat curve gives (50,50), with Y copying X when
    /// sameCurveForXandY is set.
    /// </summary>
    Vector2 GetForce(bool isWall, float time = 0)
    {
        if (isWall && allData.CurrentData.differentForceForWall)
        {
            return new Vector2(allData.CurrentData.reverseForceConstantOnWallX, allData.CurrentData.reverseForceConstantOnWallY);
        }
        

        if (allData.CurrentData.useCurveOnGround)
        {
            float forceX = allData.CurrentData.reverseForceCurveX.Evaluate(time);
            float forceY = allData.CurrentData.sameCurveForXandY
                ? forceX
                : allData.CurrentData.reverseForceCurveY.Evaluate(time);

            return new Vector2(forceX, forceY);
        }

        return new Vector2(allData.CurrentData.reverseForceConstant, allData.CurrentData.reverseForceConstantY);
    }

    void ContactWithWall(Vector2 normal, Vector2 lastDir)
    {
        // Counts as a wall when the normal is at least as horizontal as it is vertical, as with
        // (0.8,0.6). It also counts when moving against the normal's x sign, as with normal
        // (0.3,0.95) and lastDir.x -2. Because && binds tighter than ||, that second test needs
        // both x values to be nonzero.
        if(Mathf.Abs(normal.x) >= Mathf.Abs(normal.y) || 
           Mathf.Sign(lastDir.x) != Mathf.Sign(normal.x) && normal.x != 0 && lastDir.x != 0)
        {
            // Flips only the horizontal part, so (3,-1) becomes (-3,-1).
            lastDir.x *= -1;
            ChangeDirectionOnDirectionChanger(lastDir);

            if (physC ||
                controller.TryGetSpecificBehavior(out physC))
            {
                PhysicProjectileBehavior pro = projBehavior as PhysicProjectileBehavior;
                // Adds the normal to the current direction, read after the flip was passed to the
                // direction changer, so the combined push leans away from the surface.
                Vector2 dirForce = (((Vector2)(pro != null ? pro.GetDirection() : DirectionChanger.GetDirection()) + normal)).normalized;
                Vector2 force = GetForce(true);

                if (allData.CurrentData.combineDirectionAndNormal)
                {
                    physC.ChangeDirection(dirForce * force);
                }
                else
                {
                    // The multiplication is component-wise, so this gives (±force.x, 0), with the
                    // sign set by normal.x; a normal with x of 0 gives no push.
                    physC.ChangeDirection((Vector2.right * normal.x).normalized * force);
                }
            }
        }
        else if (physC ||
                 controller.TryGetSpecificBehavior(out physC))
        {
            PhysicProjectileBehavior pro = projBehavior as PhysicProjectileBehavior;
            var direction = (((Vector2) (pro != null ? pro.GetDirection() : DirectionChanger.GetDirection()) + normal)).normalized;
            var force = GetForce(false);

            if (allData.CurrentData.combineDirectionAndNormal)
            {
                physC.ChangeDirection(direction * force);
            }
            else
            {
                // Gives (0, ±force.y) in the same way; a normal with y of 0 gives no push.
                physC.ChangeDirection((Vector2.up * normal.y).normalized * force);
            }

            if (allData.CurrentData.useCurveOnGround)
            {
                if (currentGroundReboundCoroutine != null)
                {
                    CoroutineHandler.singleton.StopCoroutine(currentGroundReboundCoroutine);
                }

                // The contact already applied the curve's value at time 0; the coroutine continues
                // from the next physics step using the ground curves.
                currentGroundReboundCoroutine = CoroutineHandler.singleton.StartCoroutine(BounceOnGroundWithCurve(direction, normal, false));
            }
        }

        // Scheduled after either branch, even when no physics movement was found.
        if (allData.CurrentData.checkAfterWhileIfStillColliding > 0)
        { 
            MagicUtility.RunAfter(CheckIfShouldBounceAgain, allData.CurrentData.checkAfterWhileIfStillColliding);
        }
    }

    /// <summary>
    /// Uses the physC cached by ContactWithWall. If any Ground contact remains, it bounces again
    /// off the first one and runs the rebound actions, but unlike HandleDirections it leaves
    /// lastTime and the destroy protection untouched.
    /// </summary>
    public void CheckIfShouldBounceAgain()
    {
        filter.useLayerMask = true;
        // Shifting 1 by the layer index builds a mask with only the Ground layer; if Ground were
        // layer 8, the mask would be 256.
        filter.SetLayerMask(1 << LayerMask.NameToLayer("Ground"));
        
        if (physC.GetContacts(contactBuffer, filter) > 0)
        {
            ContactWithWall(contactBuffer[0].normal, DirectionChanger.GetDirection());
            foreach (var toDo in allData.CurrentData.toDoOnRebound)
            {
                toDo.Action(this);
            }
        }
    }
    
    public void CheckIfShouldReflectAgain()
    {
        filter.useLayerMask = true;
        filter.SetLayerMask(1 << LayerMask.NameToLayer("Ground"));
        
        if (physC ||
            controller.TryGetSpecificBehavior(out physC))
        {
            if (physC.GetContacts(contactBuffer, filter) > 0)
            {
                // More than one contact means a corner, and HandleDirections' Reflect case
                // averages the first two normals; the other modes ignore the second contact.
                if (contactBuffer.Count > 1)
                {
                    HandleDirections(contactBuffer[0], allData.CurrentData.changeDirectionType, true);
                }
                else
                {
                    // Timing picks the mode. The same frame as the last bounce forces Random,
                    // within 0.02 seconds uses the profile's mode, and anything later uses
                    // ReflectAndRandom. For example, with a last bounce at 1.00, a recheck at 1.01
                    // uses the profile's mode and one at 1.20 uses ReflectAndRandom.
                    if (lastTime == Time.time)
                    {
                        HandleDirections(contactBuffer[0], ChangeDirectionType.Random);
                    }
                    else if (lastTime + .02f >= Time.time)
                    {
                        HandleDirections(contactBuffer[0], allData.CurrentData.changeDirectionType);
                    }
                    else
                    {
                        HandleDirections(contactBuffer[0], ChangeDirectionType.ReflectAndRandom);
                    }
                }
            }
        }
    }

    IEnumerator BounceOnGroundWithCurve(Vector2 dirForce, Vector2 normal, bool isWall)
    {
        yield return new WaitForFixedUpdate();
        
        // Starts one step in, because the first sample comes after the initial wait.
        float elapsedTime = Time.fixedDeltaTime;
        // Runs until the last key's time, or the later of the two curves' last keys when they
        // differ, so each curve in use needs at least one key. With the default curves ending at 1
        // and a 0.02 step, force is added about 50 times.
        var key = allData.CurrentData.sameCurveForXandY
            ? allData.CurrentData.reverseForceCurveX.keys[allData.CurrentData.reverseForceCurveX.length-1].time
            : Mathf.Max(allData.CurrentData.reverseForceCurveX.keys[allData.CurrentData.reverseForceCurveX.length-1].time,
                allData.CurrentData.reverseForceCurveY.keys[allData.CurrentData.reverseForceCurveY.length-1].time);
        float timeLimit = key;

        while (elapsedTime <= timeLimit)
        {
            var force = GetForce(isWall, elapsedTime);

            if (allData.CurrentData.combineDirectionAndNormal)
            {
                // dirForce was fixed at contact time, so every step keeps that original direction
                // and only the force follows the curve.
                physMove.AddMovement(dirForce * force);
            }
            else
            {
                physMove.AddMovement((Vector2.up * normal.y).normalized * force);
            }

            yield return new WaitForFixedUpdate();
            elapsedTime += Time.fixedDeltaTime;
        }

        // Cleared here only when the coroutine finishes normally; OnDisable clears the handle
        // itself, and ContactWithWall replaces it.
        currentGroundReboundCoroutine = null;
    }
}
