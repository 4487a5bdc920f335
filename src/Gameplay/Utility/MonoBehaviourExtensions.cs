/*
 * Finds the controller, or a specific behavior, starting from any MonoBehaviour. A MagicBehavior
 * reaches them through its controller, and a MagicCustomController answers for itself. Any other
 * type yields null.
 */
using UnityEngine;

public static class MonoBehaviourExtensions
{
    public static MagicCustomController GetControllerFromBehavior(this MonoBehaviour monoBehaviour)
    {
        MagicBehavior behavior = monoBehaviour as MagicBehavior;

        if (behavior != null)
        {
            return behavior.controller;
        }

        MagicCustomController contoller = monoBehaviour as MagicCustomController;

        if (contoller != null)
        {
            return contoller;
        }

        return null;
    }

    public static T GetSpecificMagicBehavior<T>(this MonoBehaviour monoBehaviour) where T : MagicBehavior
    {
        // A behavior that is already of type T is returned directly, without asking the
        // controller.
        T specificBehavior = monoBehaviour as T;

        if (specificBehavior != null)
            return specificBehavior;

        MagicBehavior magicBehavior = monoBehaviour as MagicBehavior;

        if (magicBehavior != null)
        {
            return magicBehavior.controller.GetSpecificBehaviorOrNull<T>();
        }

        MagicCustomController contoller = monoBehaviour as MagicCustomController;

        if (contoller != null)
        {
            return contoller.GetSpecificBehaviorOrNull<T>();
        }

        return null;
    }
}
