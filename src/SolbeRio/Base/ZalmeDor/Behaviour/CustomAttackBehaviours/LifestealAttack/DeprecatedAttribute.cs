using System;

// Marks a field kept only for old data, hidden in the inspector when asked
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DeprecatedAttribute : Attribute
{
    public string message;
    public bool hide;

    public DeprecatedAttribute(string message, bool hide = false)
    {
        this.message = message;
        this.hide = hide;
    }
}
