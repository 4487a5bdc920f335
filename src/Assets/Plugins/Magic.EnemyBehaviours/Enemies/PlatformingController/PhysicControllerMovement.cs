/*
 * Movement controller driven by a Rigidbody2D. OnAwake selects the AddForces move type. Velocity
 * is read straight from the rigidbody, and grounding comes from a GroundCheck found among the
 * controller's children, with the base check as fallback. Direction changes write both Velocity
 * and SetVelocityTo, and GetDirection returns the current velocity.
 */
using Magic.Helpers;
using UnityEngine;

public class PhysicControllerMovement : BaseControllerMovement, IOnAwake, IDirectionChanger
{
    public GroundCheck groundCheck;

    public void OnAwake()
    {
        CurrentMoveType = MoveType.AddForces;
    }
    /// <summary>
    /// The getter reads the rigidbody directly, while the setter goes through the base
    /// implementation.
    /// </summary>
    public override Vector2 Velocity
    {
        get
        {
            return rigidB2D.velocity;
        }
        set
        {
            base.Velocity = value;
        }
    }
    public override bool GetIsGrounded()
    {
        // Falls back to the base grounding test only when no GroundCheck is linked.
        if (groundCheck)
        {
            return groundCheck.IsGrounded;
        }
        return base.GetIsGrounded();
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();

        if(this.groundCheck == null)
        {
            this.groundCheck = controller.GetComponentInChildren<GroundCheck>();
        }
    }

    public Vector2 GetDirection()
    {
        return this.Velocity;
    }

    public void ChangeDirection(Vector2 newDir)
    {
        this.Velocity = newDir;
        this.SetVelocityTo(newDir);
    }
}
