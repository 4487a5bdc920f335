using System;
using UnityEngine;

// Inspector: shows the field only when another field is true, or holds the given enum value
[AttributeUsage(AttributeTargets.Field)]
public class ShowOnConditionAttribute : PropertyAttribute
{
    public readonly string conditionField;
    public readonly Type enumType;
    public readonly object enumValue;

    public ShowOnConditionAttribute(string conditionField)
    {
        this.conditionField = conditionField;
    }

    public ShowOnConditionAttribute(string conditionField, Type enumType, object enumValue)
    {
        this.conditionField = conditionField;
        this.enumType = enumType;
        this.enumValue = enumValue;
    }
}
