using System.Collections.Generic;

// A GameAction whose value is shown in a description
public interface IGameActionWithValue
{
    string GetValueAsString();
}

public interface IGameActionWithValues
{
    void FillValuesAsString(ref List<string> values);
}
