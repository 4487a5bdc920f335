// Condition checked by a ConditionalStatusGameAction before doing its actions
public abstract class ConditionStatusData : GameData
{
    /// <summary>
    /// SELF reads the context's self controller and TARGET reads its target controller.
    /// </summary>
    public enum ETarget { SELF, TARGET }

    public abstract bool IsConditionFullfilled(ConditionalStatusGameAction.ExecuteContext context);

    /// <summary>
    /// Returns null when the chosen controller is null or has no StatusBehavior. TARGET is null
    /// when the action was called with a single caller, so subclasses must handle a null result.
    /// </summary>
    protected StatusBehavior GetTargetStatusBehavior(ETarget target, ConditionalStatusGameAction.ExecuteContext context)
    {
        MagicCustomController targetController = target == ETarget.SELF ? context.self : context.target;
        StatusBehavior statusBehavior = null;
        if (targetController != null)
        {
            targetController.TryGetSpecificBehavior(out statusBehavior);
        }
        return statusBehavior;
    }
}
