/*
 * Steers a flying controller away from nearby projectiles. A colliding sensor reports projectiles
 * entering and leaving its area. For each projectile the handler stores a sideways escape
 * direction, keyed by the projectile's root object. Each fixed step, while any entry remains, it
 * moves along the normalized sum of those directions scaled by dodgeSpeed. Entries leave the set
 * when the sensor reports an exit or when their object is no longer active in the hierarchy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.Attribute.MagicSolver.SolvedAttribute;
using Magic.Attribute.Data.Gauge;
using Magic.Attribute.MagicSolver.Targetable;
using Magic.Attribute.AppliedAttribute;
using Magic.Helpers;

public class FlyDodgeHandler : MagicBehavior, IOnEnable, IOnFixedUpdate
{
    public string[] doNotDodgeIfState;
    /// <summary>
    /// Passed to NormalMovement as the input magnitude, so it multiplies the mover's configured
    /// speeds; 1.5 means one and a half times those speeds.
    /// </summary>
    public float dodgeSpeed = 1.5f;

    public CollidingEnumerator dodgeCollider = null;
    public RoomChangeDetector room = null;
    public DamageReceiver damageReceiver = null;
    public BaseControllerMovement move = null;
    public Magic.StateMachine.StateMachine stateMachine = null;

    /// <summary>
    /// Keyed by the projectile's root object, so a second entry event from the same projectile
    /// overwrites its direction instead of adding another.
    /// </summary>
    private Dictionary<GameObject, Vector2> dodgeDirectionsDico = new Dictionary<GameObject, Vector2>();
    private bool isDodging = false;
    private Vector2 dodgeDirection = Vector2.zero;

    public void OnEnableBehavior()
    {
        // Entry events add a direction and exit events remove it; nothing here detaches these
        // handlers.
        dodgeCollider.StartCollidingEvent += DodgeBullet;
        dodgeCollider.ExitCollidingEvent += StopDodge;
    }

    public void DodgeBullet(GameObject bullet, Collider2D bulletCollider)
    {
        // If any listed state is active, the projectile is ignored and no entry is stored.
        for(int i=0;i<doNotDodgeIfState.Length; i++)
        {
            if (stateMachine.IsStateActive(doNotDodgeIfState[i])) 
            {
                return;
            }
        }
        Vector3 dir = (this.transform.position - bullet.transform.position).normalized;

        // This local shadows the field of the same name and refers to the projectile's own
        // movement, not this controller's.
        BaseControllerMovement move = bullet.transform.root.GetComponentInChildren<BaseControllerMovement>();

        if(move != null)
        { 
            Vector2 avrLastMove = move.GetAvrLastMove().normalized;
            float angle = 0;
            // The projectile's recent heading is turned a quarter turn toward one side, chosen by
            // the sign of the angle between it and the projectile-to-self direction, so the dodge
            // is perpendicular to the shot.
            if (MagicGeometry.AngleBetweenVector2(dir, avrLastMove) > 0)
            {
                angle -= 90;
            }
            else
            {
                angle += 90;
            }
            Vector3 newAvrLastMove = Quaternion.AngleAxis(angle, Vector3.forward) * avrLastMove;
            if (newAvrLastMove.sqrMagnitude > 1)
            {
                newAvrLastMove.Normalize();
            }

            
            // The cell one step along the chosen side from the projectile's center is tested. If
            // it is ground, the opposite side is used instead.
            Vector2Int cell = room.myRoom.WorldToCell((Vector2)(move.GetControllerCenter() + newAvrLastMove));
            if (room.myRoom.IsGroundOrTemporaryGround(room.myRoom.GetGroundTileAtCoords(cell)))
            {

                newAvrLastMove = Quaternion.AngleAxis(angle + 180, Vector3.forward) * avrLastMove;
            }
            dodgeDirectionsDico[bullet.transform.root.gameObject] = newAvrLastMove;
        }
        else
        {
            // A projectile without movement data has no heading, so the dodge simply points
            // straight away from it.
            Vector3 newAvrLastMove = dir;
            dodgeDirectionsDico[bullet.transform.root.gameObject] = newAvrLastMove;
        }

        RecompileDodgeDirection();
    }

    public void StopDodge(GameObject bullet)
    {
        dodgeDirectionsDico.Remove(bullet.transform.root.gameObject);
        bullet.transform.root.GetComponentInChildren<ProjectileDestroyBehavior>().toDoOnDisableWithRef -= StopDodge;
        RecompileDodgeDirection();
    }

    private void RecompileDodgeDirection()
    {
        if (dodgeDirectionsDico.Count > 0)
        {
            isDodging = true;
            dodgeDirection = Vector2.zero;
            // Inactive keys are collected first and removed afterwards, because removing from the
            // dictionary while iterating it throws.
            List<GameObject> objectToRemove = new List<GameObject>();
            foreach(KeyValuePair<GameObject, Vector2> couple in dodgeDirectionsDico)
            {
                if(!couple.Key.activeInHierarchy)
                {
                    objectToRemove.Add(couple.Key);
                }
                else
                {
                    dodgeDirection += couple.Value;
                }
            }

            foreach(GameObject o in objectToRemove)
            {
                dodgeDirectionsDico.Remove(o);
            }
            // Unity's Normalize leaves a zero vector unchanged, so opposite directions that cancel
            // produce no dodge movement. If every entry was just pruned, isDodging stays true
            // until the next call.
            dodgeDirection.Normalize();
            dodgeDirection *= dodgeSpeed;
        }
        else
        {
            isDodging = false;
        }
    }

    public void OnFixedUpdate()
    {
        if(isDodging)
        {
            move.NormalMovement(dodgeDirection.x, dodgeDirection.y);
            // Recompiling every step drops projectiles that have been deactivated without an exit
            // event.
            RecompileDodgeDirection();
        }
    }

    protected override void LinkAllDependencies()
    {
        if(room == null)
        {
            room = controller.GetComponentInChildren<RoomChangeDetector>();
        }

        if(damageReceiver == null)
        {
            damageReceiver = controller.GetComponentInChildren<DamageReceiver>();
        }

        if(dodgeCollider == null)
        {
            CollidingEnumerator[] dodgeColliders = controller.GetComponentsInChildren<CollidingEnumerator>();
            // The sensor is only picked automatically when exactly one exists; with none or
            // several it stays null.
            if(dodgeColliders.Length == 1)
            {
                dodgeCollider = dodgeColliders[0];
            }
        }

        if(move == null)
        {
            move = controller.GetComponentInChildren<BaseControllerMovement>();
        }

        if(stateMachine == null)
        {
            stateMachine = controller.GetComponentInChildren<Magic.StateMachine.StateMachine>();
        }
    }

    /// <summary>
    /// Pairs a projectile with its dodge direction.
    /// </summary>
    public class GoAndDodgeDir
    {
        public GameObject bullet;
        public Vector2 dodgeDirection;

        public GoAndDodgeDir(GameObject b, Vector2 dir)
        {
            bullet = b;
            dodgeDirection = dir;
        }
    }
}
