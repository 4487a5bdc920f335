/*
 * Runs a dash through the state machine. PerformDash checks CanDashNow, enters the Dash state,
 * spends an air dash when airborne, counts the dash in its row and fixes the direction.
 * FixedUpdateDash then moves the controller along the data's curve until the duration is spent and
 * returns to NormalMovement, and ExitDash clears the flag and the gravity modifier. Touching
 * ground refills the air dashes. UpdateSkill advances the timers that gate the next dash; OnUpdate
 * calls it only when the data allows use outside a skill.
 */
using Magic.StateMachine;
using UnityEngine;

// The game's dash: a move along the data's curve in the Dash state, air dashes refilled on the ground, a cooldown after a row of dashes
public class MagicDashHandler : DashHandler, IOnAwake, IOnUpdate
{
    public ControllerMovement movement;
    public GroundCheck groundCheck;
    public GenericInputHandler inputHandler;
    public GenericGravityHandler gravityHandler;
    public UturnHandler uturn;
    public StateMachine stateMachine;

    private int availableAirDash;
    /// <summary>
    /// Dashes since the row last reset. Reaching maxDashBeforeApplyingCooldown starts the cooldown,
    /// and a pause of timeRefillMultipleDash clears the count.
    /// </summary>
    private int dashesInRow;
    private float cooldownLeft;
    /// <summary>
    /// Starts at float.MaxValue so the first dash passes the timeBetweenMultipleDash check.
    /// </summary>
    private float timeSinceDash = float.MaxValue;
    private float dashTime;
    private Vector2 direction;
    /// <summary>
    /// Set only when the data isn't affected by gravity; null otherwise.
    /// </summary>
    private GenericGravityHandler.GravityModifier noGravity;

    public override bool IsDashing { get; set; }

    public void OnAwake()
    {
        groundCheck.OnTouchGround += ResetAvailableAirDash;
        ResetAvailableAirDash();
    }

    public override void ResetAvailableAirDash()
    {
        availableAirDash = allData.CurrentData.maxAirDash;
    }

    public override bool CanDashNow()
    {
        DashHandlerData data = allData.CurrentData;
        // Grounded dashes need no air dash left. In the air, at least one must remain, besides the
        // cooldown and the spacing since the last dash.
        return !IsDashing && cooldownLeft <= 0 && timeSinceDash >= data.timeBetweenMultipleDash.GetValue(controller)
            && (groundCheck.IsGrounded || availableAirDash > 0);
    }

    public override bool PerformDash()
    {
        if (!CanDashNow())
        {
            return false;
        }
        DashHandlerData data = allData.CurrentData;
        // Counters change only once the Dash state is active, so a refused transition spends
        // nothing.
        stateMachine.TransitionTo(StateNames.Dash);
        if (!stateMachine.IsStateActive(StateNames.Dash))
        {
            return false;
        }
        if (!groundCheck.IsGrounded)
        {
            availableAirDash--;
        }
        // Pre-increment: with maxDashBeforeApplyingCooldown 3, the third dash of a row resets the
        // count and starts the cooldown, so a fourth waits until it ends.
        if (++dashesInRow >= data.maxDashBeforeApplyingCooldown.GetValue(controller))
        {
            dashesInRow = 0;
            cooldownLeft = data.cooldown.GetValue(controller);
        }
        IsDashing = true;
        dashTime = 0;
        timeSinceDash = 0;
        direction = GetDirection(data);
        if (!data.affectByGravity)
        {
            noGravity = gravityHandler.AddGravityModifier(0);
        }
        data.OnBeginDash(this);
        return true;
    }

    Vector2 GetDirection(DashHandlerData data)
    {
        Vector2 input = new Vector2(inputHandler.GenericData.Horizontal, inputHandler.GenericData.Vertical);
        // Uses the sprite's facing for OneDir, or when the stick is near rest (squared length
        // under 0.01, length under 0.1).
        if (data.directionType == DashHandlerData.DirectionType.OneDir || input.sqrMagnitude < 0.01f)
        {
            return Vector2.right * uturn.GetSpriteDirection();
        }
        // Degrees between -180 and 180, with 0 pointing right and 90 up.
        float angle = Mathf.Atan2(input.y, input.x) * Mathf.Rad2Deg;
        switch (data.directionType)
        {
            case DashHandlerData.DirectionType.EightDir:
            case DashHandlerData.DirectionType.FourDir:
                float step = data.directionType == DashHandlerData.DirectionType.FourDir ? 90f : 45f;
                // Snaps to the nearest step. Input (0.9, 0.5) has an angle near 29 degrees, which
                // EightDir rounds to 45 and FourDir to 0, pointing right.
                angle = Mathf.RoundToInt(angle / step) * step * Mathf.Deg2Rad;
                return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            case DashHandlerData.DirectionType.Custom:
                // The first range holding the angle wins, bounds included. With no match, the
                // sprite's facing is used.
                foreach (DashHandlerData.CustomDirectionTypeData custom in data.allCustomDirections)
                {
                    if (angle >= custom.angleMin && angle <= custom.angleMax)
                    {
                        return custom.dirToTake.normalized;
                    }
                }
                return Vector2.right * uturn.GetSpriteDirection();
            default:
                return input.normalized;
        }
    }

    public override void FixedUpdateDash()
    {
        DashHandlerData data = allData.CurrentData;
        float duration = data.duration.GetValue(controller);
        dashTime += Time.fixedDeltaTime;
        // Samples the curve at the elapsed fraction of the duration. With duration 0.2 and a fixed
        // step of 0.02, the tenth step reaches the end; movement is still added on that step
        // before the transition.
        movement.AddMovement(direction * (data.speed * data.dashMove.Evaluate(dashTime / duration)));
        if (dashTime >= duration)
        {
            stateMachine.TransitionTo(StateNames.NormalMovement);
        }
    }

    public override void ExitDash()
    {
        IsDashing = false;
        gravityHandler.RemoveGravityModifier(noGravity);
        noGravity = null;
    }

    public void OnUpdate()
    {
        if (allData.CurrentData.canBeUsedOutsideOfSkill)
        {
            UpdateSkill();
            UpdateSkillWithInput();
        }
    }

    #region Skill

    public override bool CanUseNow() => CanDashNow();

    public override void Use()
    {
        PerformDash();
    }

    // The row of dashes refills after a pause; the cooldown's end runs the data's actions
    public override void UpdateSkill()
    {
        DashHandlerData data = allData.CurrentData;
        // Read by CanDashNow and by the row refill below.
        timeSinceDash += Time.deltaTime;
        if (dashesInRow > 0 && timeSinceDash >= data.timeRefillMultipleDash.GetValue(controller))
        {
            dashesInRow = 0;
        }
        if (cooldownLeft > 0)
        {
            cooldownLeft -= Time.deltaTime;
            // Fires OnDashCooldownFinished once, on the update where the cooldown crosses zero.
            if (cooldownLeft <= 0)
            {
                data.OnDashCooldownFinished(this);
            }
        }
    }

    public override void UpdateSkillWithInput()
    {
        // Tries a dash on each update where the input reads true. PerformDash refuses whatever
        // CanDashNow doesn't allow.
        if (inputHandler.GetInputValue(allData.CurrentData.inputWhenUsingOutOfSkill))
        {
            Use();
        }
    }

    public override void FixedUpdateSkill()
    {
    }

    public override SkillData GetSkillData() => allData.CurrentData;

    #endregion

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (movement == null) movement = controller.GetComponentInChildren<ControllerMovement>();
        if (groundCheck == null) groundCheck = controller.GetComponentInChildren<GroundCheck>();
        if (inputHandler == null) inputHandler = controller.GetComponentInChildren<GenericInputHandler>();
        if (gravityHandler == null) gravityHandler = controller.GetComponentInChildren<GenericGravityHandler>();
        if (uturn == null) uturn = controller.GetComponentInChildren<UturnHandler>();
        if (stateMachine == null) stateMachine = controller.GetComponentInChildren<StateMachine>();
    }
}
