/*
 * Holds dash tuning: the movement curve, air-dash and multi-dash limits, speed, direction mode
 * with custom angle ranges, and lists of game actions. OnBeginDash and OnDashCooldownFinished run
 * their action lists, in array order, against the given dash handler.
 */
using System;
using UnityEngine;
using MagicGameplay;

public class DashHandlerData : SkillData
{
    public AnimationCurve dashMove;


    public bool canBeUsedOutsideOfSkill = false;

    [GameplayInputName] public int inputWhenUsingOutOfSkill = 0;

    public int maxAirDash;
    public HandleInt maxDashBeforeApplyingCooldown = new HandleInt(1, nameof(maxDashBeforeApplyingCooldown), typeof(DashHandlerData));
    public HandleFloat timeRefillMultipleDash = new HandleFloat(0.6f, nameof(timeRefillMultipleDash), typeof(DashHandlerData));
    public HandleFloat timeBetweenMultipleDash = new HandleFloat(0.05f, nameof(timeBetweenMultipleDash), typeof(DashHandlerData));
    public bool crouchDuringDash = false;
    public float speed = 300;
    public float camSpeedMultiplier = 1;
    public int maxOccurenceByFrame = 10;
    public float upTranslate = 0.1f;
    public float deltaBotPositionDetection = -0.2f;
    public float destroyDoorTimingAfterQuitState = 0.2f;

    public DirectionType directionType;

    public CustomDirectionTypeData[] allCustomDirections;

    public bool affectByGravity = false;

    public float deltaTopPositionDetection;

    [Tooltip("Action to do when we begin to dash")]
    public GameAction[] allActions;

    public UpdatableGameActionGroup[] toDoDuringDash;
    public GameAction[] toDoWhenDashCooldownFinished;

    /// <summary>
    /// Entries that test false are skipped. Each action runs inside its own try/catch, so an
    /// exception in one is logged and the remaining actions still run.
    /// </summary>
    public virtual void OnBeginDash(DashHandler dashH)
    {
        for (int i = 0; i < allActions.Length; i++)
        {
            if (allActions[i])
            {
                try
                {
                    allActions[i].Action(dashH);
                }
                catch (Exception e)
                {
                    Magic.Helpers.MagicDebug.DebugLogException(e);
                }
            }
        }
    }

    public virtual void OnDashCooldownFinished(DashHandler dashH)
    {
        for (int i = 0; i < toDoWhenDashCooldownFinished.Length; i++)
        {
            if (toDoWhenDashCooldownFinished[i])
            {
                try
                {
                    toDoWhenDashCooldownFinished[i].Action(dashH);
                }
                catch (Exception e)
                {
                    Magic.Helpers.MagicDebug.DebugLogException(e);
                }
            }
        }
    }

    /// <summary>
    /// should be at least vectorup
    /// </summary>
    [System.Serializable]
    public class CustomDirectionTypeData
    {
        public Vector2 dirToTake = Vector2.zero;
        public float angleMin = 45;
        public float angleMax = 135;
    }


    public enum DirectionType
    {
        OneDir, EightDir, OmniDir, FourDir, Custom
    }

}
