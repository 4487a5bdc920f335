/*
 * Adds or removes a list of flags through the GlobalFlagsHandler singleton when this game action
 * runs, either at once or after a delay. Action chooses between an immediate call and
 * MagicUtility.RunAfter, and ChangeFlag then dispatches on the state and type fields. For global
 * and per-controller-type flags it picks a single-flag call when the list holds one flag and a
 * batch call when it holds more; camera and manager flags always use the list call. An empty
 * flagToCheck list changes nothing.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

public class ChangeGlobalFlagState : GameAction
{
    /// <summary>
    /// Whether ChangeFlag adds the listed flags or removes them.
    /// </summary>
    public enum State
    {
        Add,
        Remove
    }
    /// <summary>
    /// Which group of GlobalFlagsHandler calls is used; only PerControllerTypeGlobalFlag also uses
    /// specificControllerTypeKey.
    /// </summary>
    public enum Type
    {
        GlobalFlag,
        CameraFlag,
        ManagerFlag,
        PerControllerTypeGlobalFlag
    }
    public State state = State.Add;
    public Type type = Type.GlobalFlag;
    /// <summary>
    /// Read only for PerControllerTypeGlobalFlag, where it is passed unchanged with the flags to
    /// the handler.
    /// </summary>
    public string specificControllerTypeKey;
    /// <summary>
    /// Exactly zero applies the change in the same call; any other value hands it to
    /// MagicUtility.RunAfter with this value.
    /// </summary>
    public float delay;
    public override void Action(MonoBehaviour actionCaller)
    {
        if (delay == 0)
        {
            ChangeFlag(actionCaller);
        }
        else
        {
            // The lambda reads state, type and flagToCheck only when it runs, so edits made to
            // them during the delay decide what actually changes.
            MagicUtility.RunAfter(() => ChangeFlag(actionCaller), delay);
        }
    }

    public void ChangeFlag(MonoBehaviour actionCaller)
    {
        switch (state)
        {
            case State.Add:
                switch (type)
                {
                    case Type.GlobalFlag:
                        // Two or more flags go through the batch call, exactly one through the
                        // single-flag call, and zero flags fall through both branches.
                        if (flagToCheck.Count > 1)
                        {
                            GlobalFlagsHandler.singleton.AddFlags(flagToCheck);
                        }
                        else if (flagToCheck.Count == 1)
                        {
                            GlobalFlagsHandler.singleton.AddFlag(flagToCheck[0]);
                        }
                        break;
                    case Type.CameraFlag:
                        // Camera flags have only a list call in this switch, so one flag and many
                        // flags take the same path.
                        if (flagToCheck.Count >= 1)
                        {
                            GlobalFlagsHandler.singleton.AddFlagsCamera(flagToCheck);
                        }
                        break;
                    case Type.ManagerFlag:
                        if (flagToCheck.Count >= 1)
                        {
                            GlobalFlagsHandler.singleton.AddFlagsManager(flagToCheck);
                        }
                        break;
                    case Type.PerControllerTypeGlobalFlag:
                        if (flagToCheck.Count > 1)
                        {
                            GlobalFlagsHandler.singleton.AddFlagsToControllerType(flagToCheck, specificControllerTypeKey);
                        }
                        else if (flagToCheck.Count == 1)
                        {
                            GlobalFlagsHandler.singleton.AddFlagToControllerType(flagToCheck[0], specificControllerTypeKey);
                        }
                        break;
                    default:
                        break;
                }

                break;
            case State.Remove:
                switch (type)
                {
                    case Type.GlobalFlag:
                        // Checks the single-flag case first, the reverse of the Add branch, but
                        // the outcome per count is the same: one flag uses RemoveFlag, more use
                        // RemoveFlags.
                        if (flagToCheck.Count == 1)
                        {
                            GlobalFlagsHandler.singleton.RemoveFlag(flagToCheck[0]);
                        }
                        else if (flagToCheck.Count > 1)
                        {
                            GlobalFlagsHandler.singleton.RemoveFlags(flagToCheck);
                        }
                        break;
                    case Type.CameraFlag:
                        if (flagToCheck.Count >= 1)
                        {
                            GlobalFlagsHandler.singleton.RemoveFlagsCamera(flagToCheck);
                        }
                        break;
                    case Type.ManagerFlag:
                        if (flagToCheck.Count >= 1)
                        {
                            GlobalFlagsHandler.singleton.RemoveFlagsManagers(flagToCheck);
                        }
                        break;
                    case Type.PerControllerTypeGlobalFlag:
                        if (flagToCheck.Count > 1)
                        {
                            GlobalFlagsHandler.singleton.RemoveFlagsForControllerType(flagToCheck, specificControllerTypeKey);
                        }
                        else if (flagToCheck.Count == 1)
                        {
                            GlobalFlagsHandler.singleton.RemoveFlagForControllerType(flagToCheck[0],
                                specificControllerTypeKey);
                        }

                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Initialised to an empty list, so the Count checks in ChangeFlag start from zero instead of a
    /// null list.
    /// </summary>
    public List<Flag> flagToCheck = new List<Flag>();
}
