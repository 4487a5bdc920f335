/*
 * Each physics step, pushes registered Rigidbody2D bodies and ground controllers along with the
 * velocity that this object's Rigidbody2D has at their positions. Rigidbodies get a physics force
 * scaled by their own mass and drag. Controllers get a movement offset plus a ground movement and
 * velocity record. The Add and Remove methods fill the two lists, and FixedUpdate prunes destroyed
 * entries before using them. Only the first ApplySimilarForces on a GameObject survives Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;

/// <summary>
/// This class is meant to go along with the ControllerForceField, 
/// which basically pushes the rigidbodies and controllers away from it.
/// 
/// This class is meant to go on platforms, and apply to the platforms 
/// the same effect. The platform returns pushing back what's on it so the 
/// positions stay the same, and therefore it's like the character is not 
/// affected by the ControllerForceField at all, with the exception that 
/// it is still pushed when jumping, yet not really 
/// on the ground.
/// </summary>
[RequireComponent(typeof(RegisterControllers))]
public class ApplySimilarForces : MonoBehaviour, IRegisterControllers
{
    /// <summary>
    /// Source of every push; if left unassigned, Start takes the Rigidbody2D on the same
    /// GameObject, and FixedUpdate does nothing while it is null.
    /// </summary>
    public Rigidbody2D myRigidBody;
    public List<Rigidbody2D> others = new List<Rigidbody2D>();
    public List<GroundControllerMovement> othersController = new List<GroundControllerMovement>();
    /// <summary>
    /// Scales every force and movement sent in FixedUpdate, while xOnlyForceRatio scales only the
    /// horizontal part.
    /// </summary>
    public float forceRatio = 1f;
    public float xOnlyForceRatio = 1f;
    /// <summary>
    /// When true, the vertical velocity passes to controllers unchanged, with no ground-distance
    /// boost and no zeroing of upward motion.
    /// </summary>
    public bool freeYForce;
    /// <summary>
    /// Floor for mass and drag so the ratios below never divide by zero.
    /// </summary>
    const float MINIMUM_MASS_DRAG = 0.1f;

    public void Awake()
    {
        // Keeps only the first component of this type on the GameObject, so targets are never
        // pushed twice by the same object.
        if (GetComponents<ApplySimilarForces>()[0] != this)
        {
            Destroy(this);
        }

    }
    public void Start()
    {
        if (myRigidBody == null)
        {
            myRigidBody = GetComponent<Rigidbody2D>();
        }
    }

    public void FixedUpdate()
    {
        if (others != null && myRigidBody != null)
        {
            MagicUtility.RemoveNull(others);
            MagicUtility.RemoveNull(othersController);

            if (others.Count == 0 && othersController.Count == 0)
            {
                return;
            }
            float myMass = Mathf.Max(myRigidBody.mass, MINIMUM_MASS_DRAG);
            float myDrag = Mathf.Max(myRigidBody.drag, MINIMUM_MASS_DRAG);
            for (int i = 0; i < others.Count; i++)
            {
                if (others[i] == null)
                {
                    others.RemoveAt(i);
                    i--;
                    continue;
                }

                // The platform's mass and drag cancel out in forceAdd, so the result is point
                // velocity × other mass × other drag (each floored at 0.1). For example, velocity
                // (2,0), mass 3 and drag 1 give (6,0) before the ratios.
                var force = myRigidBody.GetPointVelocity(others[i].transform.position) * myMass * myDrag;

                var dragRatio = Mathf.Max(others[i].drag, MINIMUM_MASS_DRAG) / myDrag;
                var massRatio = Mathf.Max(others[i].mass, MINIMUM_MASS_DRAG) / myMass;
                var forceAdd = force * massRatio * dragRatio;



                forceAdd.x *= xOnlyForceRatio;

                others[i].AddForce(forceAdd * forceRatio, ForceMode2D.Force);
            }
            for (int i = 0; i < othersController.Count; i++)
            {
                if (othersController[i] == null)
                {
                    othersController.RemoveAt(i);
                    i--;
                    continue;
                }

                // For a controller, the raw point velocity is used as a movement offset, with no
                // mass or drag scaling.
                var force = myRigidBody.GetPointVelocity(othersController[i].GetPosition());

                var forceWithoutPush = Vector2.zero;
                if (force.y < 0f && !freeYForce)
                {
                    float maxRet = 5f;
                    var ret = othersController[i].GetLastGroundDistanceToController();
                    ret = Mathf.Clamp(ret, -maxRet, maxRet);

                    // When moving down, the push grows with the last ground distance clamped to
                    // [-5,5]. For example, vy -2 and distance 0.1 give additional -1.2, so force.y
                    // becomes -3.2 and the ground movement y is -1.2.
                    var additionalForce = force.y * (0.5f + ret);
                    force.y += additionalForce;
                    forceWithoutPush.y = additionalForce;
                }
                else
                {
                    forceWithoutPush.y = force.y;
                }

                // Zero or upward platform motion adds no vertical movement. It is still recorded
                // in forceWithoutPush.y from the else branch.
                if (force.y >= 0f && !freeYForce)
                {
                    force.y = 0f;
                }


                force.x *= xOnlyForceRatio;
                othersController[i].AddMovement(force * forceRatio);

                // Ground movement x takes xOnlyForceRatio but not forceRatio, unlike the movement
                // added above.
                forceWithoutPush.x = force.x;


                // Passes the whole platform velocity along with the filtered ground movement.
                othersController[i].SetGroundMovementAndVelocity(forceWithoutPush, myRigidBody.velocity);


            }
        }
    }

    public void AddRigidbody(Rigidbody2D c)
    {
        MagicGameObject.AddUniqueList<List<Rigidbody2D>, Rigidbody2D>(others, c);
    }
    public void RemoveRigidbody(Rigidbody2D c)
    {
        others.Remove(c);
    }
    public void AddControllerMovement(GroundControllerMovement c)
    {
        MagicGameObject.AddUniqueList<List<GroundControllerMovement>, GroundControllerMovement>(othersController, c);
    }
    public void RemoveControllerMovement(GroundControllerMovement c)
    {
        if (c != null)
        {
            // Clears the controller's ground record before forgetting it, so it stops carrying the
            // last platform movement.
            c.SetGroundMovementAndVelocity(Vector2.zero, Vector2.zero);
            othersController.Remove(c);
        }
    }
    public bool Contains(GroundControllerMovement c)
    {
        return othersController.ContainsCustom(c);
    }

    /// <summary>
    /// Scales by each controller's own mass and drag, and forceRatio is not applied here.
    /// </summary>
    public void AddForceToAll(Vector2 force)
    {
        foreach (GroundControllerMovement g in othersController)
        {
            g.AddMovement(force * g.Mass * g.Drag);
        }
    }
}
