/// <summary>
/// Status conditionnal data to be fullfiled if the wanted statu data is present on the wanted controller (target or self).
/// </summary>
public class StatusAppliedConditionStatusData : ConditionStatusData
{
    #region Fields

    public ETarget target;
    public GenericStatusData statusToBePresent;

    /// <summary>
    /// When false, the condition is met by the absence of the status.
    /// </summary>
    public bool shouldBePresent = true;

    #endregion

    /// <summary>
    /// Return true if the condition is fullfilled, false otherwise.
    /// </summary>
    /// <param name="context">Multiple data to be used to check if the condition is fullfilled.</param>
    public override bool IsConditionFullfilled(ConditionalStatusGameAction.ExecuteContext context)
    {
        StatusBehavior statusBehaviour = GetTargetStatusBehavior(target, context);
        if(statusBehaviour == null)
        {
            // A missing StatusBehavior on the chosen side fails the condition even when
            // shouldBePresent is false.
            return false;
        }

        bool isPresent = statusBehaviour.ContainsMyData(statusToBePresent);
        if (!shouldBePresent)
        {
            return !isPresent;
        }

        return isPresent;
    }
}
