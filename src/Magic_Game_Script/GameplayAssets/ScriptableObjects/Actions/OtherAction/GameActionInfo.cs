using System;

// Where a GameAction is listed in the inspector's menu of actions
[AttributeUsage(AttributeTargets.Class)]
public class GameActionInfo : Attribute
{
    public enum Type
    {
        Action
    }

    public string group;
    public Type type;
}
