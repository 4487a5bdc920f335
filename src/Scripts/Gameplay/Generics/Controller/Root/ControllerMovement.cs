/*
 * Abstract base for moving a controller through a Rigidbody2D and its physics colliders.
 * Subclasses supply movement, position and rotation, while this base caches the main collider's
 * bounds on each update and on enable, and derives anchor points such as top, bottom, corners,
 * front and back from that cached box. Movement settings are held per flag set in allData and
 * refreshed through SetThisFlags. Dependencies are linked from the transform root, and the main
 * collider's parent can become the controller's collider holder.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using UnityEngine;

public abstract class ControllerMovement : MagicBehavior, IFlagable, IOnUpdate, IOnEnable, IDuplicable
{
    [Serializable]
    public class ControllerMovementCouple : FlagDataCouple<ControllerMovementData>
    {
    }
    [Serializable]
    public class ControllerMovementFlagToData : FlagToDataList<ControllerMovementData, ControllerMovementCouple>
    {
    }
    
    

    [SerializeField]
    public Rigidbody2D rigidB2D;
    
    public Collider2D[] physicColComps;
    /// <summary>
    /// Refreshed in OnUpdate and OnEnableBehavior only when physicColComps is non-empty and
    /// MainPhysicColComp is set; otherwise it keeps its last value, zero-sized at first.
    /// </summary>
    protected Bounds cachedBounds;

    public enum MoveType
    {
        SetVelocity,
        AddRealMove,
        AddForces,
        TransformMove
    }

    public ControllerMovementFlagToData allData = new ControllerMovementFlagToData();

    public abstract MoveType CurrentMoveType { get; set; }
    public bool IntertiaActive { get; set; } = true;

    public abstract Vector2 Velocity { get; set; }

    public bool WillNeverMove { get; set; }
    public int CanPerformNormalMovement { get; set; }

    public abstract Collider2D MainPhysicColComp { get; }
    
    /// <summary>
    /// Read straight from the Rigidbody2D, so they reflect changes made by SetDrag or by other
    /// code.
    /// </summary>
    public float Drag => rigidB2D.drag;
    public float Mass => rigidB2D.mass;

    public abstract Vector2 GetAvrLastMove();
    public abstract bool GetIsGrounded();
    public abstract Vector3 GetPosition();
    public abstract Vector3 GetTransformPosition();
    
    public void SetDrag(float value)
    {
        rigidB2D.drag = value;
    }
    public abstract Quaternion GetRotation();
    public abstract void SetRotation(Quaternion newRot);
    public abstract void SetRotation(float newRot);
    
    public abstract void AddMovement(Vector2 force);
    public abstract void AddInstantMovement(Vector2 force);

    public abstract void SetMovement(Vector2 force);

    public abstract void AddTorque(float force);
    
    public abstract Vector2 GetFootPosition();

    public abstract void Translate(Vector3 move);

    public abstract void Translate(float x, float y, float z);

    public abstract void InstantMoveTo(Vector3 newPos);

    public abstract void TeleportTo(Vector3 newPos);

    public abstract bool WalkOnRoof();

    public abstract void NormalMovement(float horizontal, float vertical, float overrideSpeedX = -1, float overrideSpeedY = -1);

    public Bounds GetBounds()
    {
        return cachedBounds;
    }
    
    public virtual Vector3 GetControllerCenter()
    {
        return GetBounds().center;
    }

    /// <summary>
    /// Places the centre half the bounds height above the transform position; with extents.y 1 and
    /// position (2,0,0) the result is (2,1,0).
    /// </summary>
    public Vector3 GetControllerCenterNoBounds()
    {
        return GetTransformPosition() + Vector3.up * GetBounds().extents.y;
    }

    /// <summary>
    /// The bounds result is built as a Vector2, so its z is 0, while the transform path keeps the
    /// transform's z.
    /// </summary>
    public Vector3 GetControllerCenterBottom(bool useBounds = true) 
    {
        if (useBounds)
        {
            return new Vector2(GetBounds().center.x, GetBounds().min.y);
        } else
        {
            return GetTransformPosition();
        }
    }
    
    /// <summary>
    /// Without bounds the top is the transform position plus the full bounds height; with bounds it
    /// is the centre plus half the height, so centre (0,1) and extents (0.5,1) give (0,2).
    /// </summary>
    public Vector3 GetControllerTop(bool useBounds = true)
    {
        if (!useBounds) return GetTransformPosition() + Vector3.up * GetBounds().size.y;
        return GetBounds().center + Vector3.up * GetBounds().extents.y;
    }
    
    /// <summary>
    /// With the same example box, the left top is (-0.5,2) when bounds are used; the other path
    /// starts from GetControllerCenterNoBounds.
    /// </summary>
    public Vector3 GetControllerLeftTop(bool useBounds = true) 
    {
        return (useBounds ? GetControllerCenter() : GetControllerCenterNoBounds()) + Vector3.left * GetBounds().extents.x + Vector3.up * GetBounds().extents.y;
    }
    
    public Vector3 GetControllerRightTop(bool useBounds = true)
    {
        return (useBounds? GetControllerCenter() : GetControllerCenterNoBounds()) + Vector3.right * GetBounds().extents.x + Vector3.up * GetBounds().extents.y;
    }
    
    /// <summary>
    /// With bounds, GetControllerBottom(true) gives the box's bottom centre, (0,0) for the example
    /// box, so this returns (-0.5,0).
    /// </summary>
    public Vector3 GetControllerLeftBottom(bool useBounds = true) 
    {
        return (useBounds ? GetControllerBottom(useBounds) : GetTransformPosition()) + Vector3.left * GetBounds().extents.x;
    }
    
    public Vector3 GetControllerRightBottom(bool useBounds = false)
    {
        return (useBounds ? GetControllerBottom(useBounds) : GetTransformPosition()) + Vector3.right * GetBounds().extents.x;   
    }
    
    /// <summary>
    /// A negative sprite direction puts the front on the left by flipping the x offset, and a null
    /// uturn is treated as facing right.
    /// </summary>
    public Vector3 GetControllerBottomFront(UturnHandler uturn, bool useBounds = true)
    {
        float extendX = GetBounds().extents.x;
        if (uturn && uturn.GetSpriteDirection() < 0)
        {
            extendX = -extendX;

        }

        return GetControllerBottom(useBounds) + Vector3.right * extendX;
    }

    public Vector3 GetControllerTopFront(UturnHandler uturn, bool useBounds = true)
    {
        if (uturn.GetSpriteDirection() < 0)
        {
            return GetControllerLeftTop(useBounds);
        }
        else
        {
            return GetControllerRightTop(useBounds);
        }
    }
    
    public Vector3 GetControllerCenterFront(UturnHandler uturn, bool useBounds = true)
    {
        float extendX = GetBounds().extents.x;
        if (uturn && uturn.GetSpriteDirection() < 0)
        {
            extendX = -extendX;
        }

        return (useBounds ? GetControllerCenter() : GetControllerCenterNoBounds()) + Vector3.right * extendX;
    }
    
    /// <summary>
    /// Gives the transform position by default; with bounds it is the centre minus half the height.
    /// </summary>
    public Vector3 GetControllerBottom(bool useBounds = false) 
    {
        if (!useBounds) return GetTransformPosition();
        return GetBounds().center - Vector3.up * GetBounds().extents.y;
    }
    
    /// <summary>
    /// Mirror of the front lookup: a direction of 0 or more puts the back on the left, so zero
    /// counts as facing right.
    /// </summary>
    public Vector3 GetControllerBottomBack(UturnHandler uturn, bool useBounds = true) 
    {
        float extendX = GetBounds().extents.x;
        if (uturn && uturn.GetSpriteDirection() >= 0)
        {
            extendX = -extendX;

        }
        
        return GetControllerBottom(useBounds) + Vector3.right * extendX;
    }

    public void EnablePhysicCollider(bool enable)
    {
        for (int c = 0; c < physicColComps.Length; c++)
        {
            if (physicColComps[c])
            {
                physicColComps[c].enabled = enable;
            }
        }
    }

    public bool HasRigidbody(Rigidbody2D toTest)
    {
        return rigidB2D == toTest;
    }
    
    public void SetConstraints(RigidbodyConstraints2D newConstraints)
    {
        rigidB2D.constraints = newConstraints;
    }

    public void LinkToJoint(Joint2D toLink)
    {
        toLink.connectedBody = rigidB2D;
    }

    /// <summary>
    /// Fills contacts through Rigidbody2D.GetContacts and returns how many were written.
    /// </summary>
    public int GetContacts(List<ContactPoint2D> contacts, ContactFilter2D contactFilter)
    {
        return rigidB2D.GetContacts(contactFilter, contacts);
    }

    public virtual void SetAngularVelocity(float v)
    {
        rigidB2D.angularVelocity = v;
    }

    protected override void LinkAllDependencies()
    {
        if (rigidB2D == null)
        {
            rigidB2D = transform.root.GetComponentInChildren<Rigidbody2D>();   
        }

        // Uses the main collider's parent as the controller's collider holder only when none is
        // set, colliders are listed and that collider has a parent.
        if (controller.allCollidersHandler == null && physicColComps.Length > 0 && MainPhysicColComp && MainPhysicColComp.transform.parent)
        {
            controller.allCollidersHandler = MainPhysicColComp.transform.parent.gameObject;
        }
    }

    private void CreateNewData()
    {
        ScriptableCreator.CreateScriptable<ControllerMovementData>();
    }
    
    public virtual void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }
    
    public virtual void OnUpdate()
    {
        RefreshBounds();
    }

    public virtual void RefreshBounds()
    {
        if (physicColComps.Length > 0)
        {
            if (MainPhysicColComp)
            {
                cachedBounds = MainPhysicColComp.bounds;
            }
        } 
    }
    
    public virtual void OnEnableBehavior()
    {
        RefreshBounds();
        
        // Logs when colliders are listed but no main collider resolves, which leaves the cached
        // bounds zero-sized.
        if (GetBounds().size == Vector3.zero && physicColComps.Length > 0 && MainPhysicColComp == null)
        {
            Magic.Helpers.MagicDebug.DebugLogError(controller.gameObject.name + "Cached bounds is empty, please check physic collider in Links");
        }

        // CanPerformNormalMovement is zeroed on each enable, after the bounds check.
        CanPerformNormalMovement = 0;
    }
}
