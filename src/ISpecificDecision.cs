// An action that a SpecificDecisionLink can run with the decision's parameter
public interface ISpecificDecision
{
    void Do(string param);
}
