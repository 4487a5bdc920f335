/*
 * Activation guard for a behavior: the subclass hooks run only when the state actually changes,
 * and IsActive is set only after the hook returns, so a hook that throws leaves it unchanged.
 */
using UnityEngine;

public abstract class ActivableMagicBehavior : MagicBehavior
{
    public bool IsActive { get; private set; }

    public class EnableParam
    {
        public EnableParam()
        {
            
        }
    }
    /// <summary>
    /// Calling again with the same flag does nothing; param reaches only the enable hook.
    /// </summary>
    public void EnableBehavior(bool enable, EnableParam param = null)
    {
        if (enable && !IsActive)
        {
            EnableBehavior(param);
            IsActive = true;
        }
        else if (!enable && IsActive)
        {
            DisableBehavior();
            IsActive = false;
        }
    }

    protected abstract void EnableBehavior(EnableParam param);
    protected abstract void DisableBehavior();

    protected override void LinkAllDependencies()
    {
    }
}
