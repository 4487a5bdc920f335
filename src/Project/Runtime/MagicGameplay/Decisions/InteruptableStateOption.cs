// A behavior that may ask to interrupt the current state
public interface InteruptableStateOption
{
    string GetNextStateName();
    bool NeedToBeInterupted();
}
