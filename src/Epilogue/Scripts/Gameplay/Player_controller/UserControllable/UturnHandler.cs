/*
 * Decides which way a character faces and how it turns around. MeshDirectionChoose compares
 * horizontal input with the current facing. It then either flips at once through FlipCharacter,
 * which mirrors the x scale, or starts a timed u-turn that plays an animation and blocks further
 * u-turns for flipCD seconds. A u-turn counts as in progress while LastPerformUturnTime is
 * nonzero; ResetUturn clears it, FlipCharacter calls ResetUturn, and OnUpdate calls it after more
 * than one second, while also counting the NoCanFlipTime and NoUturnTime cooldowns down. Settings
 * come from allData, selected from the active flags by SetThisFlags.
 */
using System;
using UnityEngine;

public class UturnHandler : MagicBehavior, IOnUpdate, IOnEnable, IFlagable
{
    public ControllerAnimation animationContr;
    public BaseControllerMovement mov;
    public WallCheckController wallCheckController;
    public GenericInputHandler inputHandler;
    private bool playerIsCrouch;
    public bool PlayerIsCrouch
    {
        get
        {
            return playerIsCrouch;
        }
        set
        {
            playerIsCrouch = value;
        }
    }

    [Serializable]
    public class Couple : FlagDataCouple<UturnHandlerData>
    {
    }

    [Serializable]
    public class CustomFlagToData : FlagToDataList<UturnHandlerData, Couple>
    {
    }

    public CustomFlagToData allData = new CustomFlagToData();
    private bool canPerformuturn = true;
    /// <summary>
    /// Setting either permission to false also clears any u-turn in progress and its cooldown.
    /// </summary>
    public bool CanPerformUturn { get { return canPerformuturn; } set { if (value == false) { ResetUturn(); } canPerformuturn = value; } }

    private bool canFlipCharacter = true;
    public bool CanFlipCharacter { get { return canFlipCharacter; } set { if (value == false) { ResetUturn(); } canFlipCharacter = value; } }

    public float NoCanFlipTime { get; set; }
    public float NoUturnTime { get; set; }
    public bool DoDirectFlip { get; set; }
    public Action OnUturnPerformed { get; set; }
    public float LastPerformUturnTime { get; set; }

    private void CreateNewData()
    {
        ScriptableCreator.CreateScriptable<UturnHandlerData>();
    }

    protected override void LinkAllDependencies()
    {
        if (!animationContr)
        {
            animationContr = controller.transform.root.GetComponentInChildren<ControllerAnimation>();
        }

        if (!mov)
        {
            mov = controller.transform.root.GetComponentInChildren<BaseControllerMovement>();
        }

        if (!wallCheckController)
        {
            wallCheckController = controller.transform.root.GetComponentInChildren<WallCheckController>();
        }

        if (!inputHandler)
        {
            inputHandler = controller.transform.root.GetComponentInChildren<GenericInputHandler>();
        }
    }

    public virtual float GetSpriteDirection()
    {
        // Mathf.Sign gives 1 for a positive or zero x scale and -1 for a negative one.
        return Mathf.Sign(mov.GetLastScale().x);
    }

    public virtual float GetSpriteDirectionAfterCurrentUturn()
    {
        if (IsPerformingUturn())
        {
            // While a u-turn is in progress, the facing it will end with is the opposite of the
            // current one.
            return Mathf.Sign(-mov.GetLastScale().x);
        }
        else
        {
            return Mathf.Sign(mov.GetLastScale().x);
        }
    }

    public Vector2 GetFrontDir()
    {
        // The right vector times the sign of the world x scale: a mirrored, unrotated character
        // with scale -1 gives (-1, 0).
        return controller.Transform.right * Mathf.Sign(controller.Transform.lossyScale.x);
    }

    public Vector2Int GetFrontDirInt()
    {
        // Components are truncated toward zero, so a tilted axis such as (0.7, 0.7) becomes (0,
        // 0).
        return new Vector2Int((int)(controller.Transform.right.x * Mathf.Sign(controller.Transform.lossyScale.x)), (int)(controller.Transform.right.y * Mathf.Sign(controller.Transform.lossyScale.x)));
    }

    public Vector2Int GetDownDirInt()
    {
        // The opposite of the transform's up axis, truncated the same way and unaffected by
        // mirroring.
        return new Vector2Int(-(int)controller.Transform.up.x, -(int)controller.Transform.up.y);
    }

    public virtual void FlipCharacter(bool force = false)
    {
        if (!allData.CurrentData.canPerformUturn)
            return;

        // force skips the CanFlipCharacter and NoCanFlipTime checks, but not the data's
        // canPerformUturn.
        if (force || (CanFlipCharacter && NoCanFlipTime <= 0))
        {
            controller.Transform.localScale = new Vector3(controller.Transform.localScale.x * -1,
                controller.Transform.localScale.y, controller.Transform.localScale.z);
            if (mov)
            {
                // Negating the z angle keeps the rotation handler's tilt mirrored with the body;
                // for example, 30 degrees becomes -30.
                mov.rotationHandler.localRotation = Quaternion.Euler(0, 0, -mov.rotationHandler.localRotation.eulerAngles.z);
            }
            if (wallCheckController)
            {
                wallCheckController.RefreshWalls();
            }
            mov.RefreshPosScale();
        }

        // Reached whether or not the flip was allowed, so listeners and the u-turn reset run even
        // when the scale did not change.
        if (OnUturnPerformed != null)
        {
            OnUturnPerformed();
        }
        ResetUturn();
    }

    public void VerticalFlipCharacter(bool reverse)
    {
        // The y scale goes through SetSign with -1 when reverse and 1 otherwise; none of the
        // permission or cooldown checks apply on this path.
        controller.Transform.localScale = new Vector3(controller.Transform.localScale.x, Magic.Helpers.MagicMath.SetSign(controller.Transform.localScale.y, reverse ? -1 : 1), controller.Transform.localScale.z);
        if (mov)
        {
            mov.rotationHandler.localRotation = Quaternion.Euler(0, 0, -mov.rotationHandler.localRotation.eulerAngles.z);
        }
        if (wallCheckController)
        {
            wallCheckController.RefreshWalls();
        }
        mov.RefreshPosScale();
    }

    public void OnUpdate()
    {
        // Timers only count down while positive, so they can end slightly below zero; the checks
        // treat any value at or below zero as expired.
        if (NoCanFlipTime > 0)
        {
            NoCanFlipTime -= Time.deltaTime;
        }

        if (NoUturnTime > 0)
        {
            NoUturnTime -= Time.deltaTime;
        }

        // A u-turn left unfinished for more than one second is cleared so that it no longer blocks
        // new turns.
        if (IsPerformingUturn() && Time.time - LastPerformUturnTime > 1)
        {
            ResetUturn();
        }
    }

    public virtual bool MeshDirectionChoose(float horizontal, float vertical, float xVel, bool IsJumping = false, bool forceFlip = false)
    {
        if (!allData.CurrentData.canPerformUturn)
            return false;

        if (NoUturnTime > 0)
        {
            return false;
        }

        //Logic is only for horizontal so far.
        if (CanPerformUturn)
        {
            // True when input points against the facing past the threshold; for example, facing 1
            // with minHorizontalChangeSide 0.05, horizontal -0.3 qualifies and -0.03 does not.
            bool n = (GetSpriteDirection() > 0 && horizontal < -allData.CurrentData.minHorizontalChangeSide) || GetSpriteDirection() < 0 && horizontal > allData.CurrentData.minHorizontalChangeSide;

            if ((horizontal != 0) && n)
            {
                // Jumping, forced flips, alwaysDirectFlip or DoDirectFlip turn at once; otherwise
                // a u-turn starts only if none is running, and the method returns true in both
                // cases.
                if (IsJumping || forceFlip || allData.CurrentData.alwaysDirectFlip || DoDirectFlip)
                {
                    FlipCharacter(forceFlip);
                    return true;
                }
                else if (!IsPerformingUturn())
                {
                    EffectivePerformUturn(xVel);
                    return true;
                }
            }
        }
        return false;
    }

    public void ResetUturn()
    {
        // Zero is the "no u-turn" value that IsPerformingUturn tests.
        LastPerformUturnTime = 0;
        NoUturnTime = 0;
    }

    public bool IsPerformingUturn()
    {
        return LastPerformUturnTime != 0;
    }

    private void EffectivePerformUturn(float xVel)
    {
        LastPerformUturnTime = Time.time;
        // Blocks MeshDirectionChoose for flipCD seconds, 0.35 by default.
        NoUturnTime = allData.CurrentData.flipCD;
        // Only a positive x velocity picks the crouch, run or walk animations; zero or negative
        // velocity plays the idle u-turn.
        if (xVel > 0)
        {
            if (playerIsCrouch)
            {
                animationContr.PlayAnim( allData.CurrentData.crouchToUturnAnim);
            }
            else if (allData.CurrentData.checkRunUturn && inputHandler != null)
            {
                // With the default threshold of 0.2, an input of 0.5 plays the run animation and
                // 0.1 plays the walk one.
                if (Mathf.Abs(Mathf.Abs(inputHandler.GenericData.Horizontal)) >= allData.CurrentData.minInputValueRunUturn)
                {
                    animationContr.PlayAnim(allData.CurrentData.runToUturnAnim);
                }
                else
                {
                    animationContr.PlayAnim(allData.CurrentData.walkToUturnAnim);
                }
            }
            else
            {
                animationContr.PlayAnim(allData.CurrentData.idleToUturnAnim);
            }
        }
        else
        {
            animationContr.PlayAnim(allData.CurrentData.idleToUturnAnim);
        }
        OnPerformUturn();
    }

    /// <summary>
    /// Hook for subclasses, called after the animation has been requested.
    /// </summary>
    public virtual void OnPerformUturn() { }

    public void SetThisFlags(System.Collections.Generic.List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    public void OnEnableBehavior()
    {
        // Both permissions are restored and any stale u-turn is cleared each time the behavior is
        // enabled.
        CanFlipCharacter = true;
        CanPerformUturn = true;
        ResetUturn();
    }
}
