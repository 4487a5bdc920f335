using UnityEngine;

// Shows the field only while the named field holds one of the values
public class ConditionalHideAttribute : PropertyAttribute
{
    public string conditionalSourceField;
    public object[] values;

    public ConditionalHideAttribute(string conditionalSourceField, params object[] values)
    {
        this.conditionalSourceField = conditionalSourceField;
        this.values = values;
    }
}
