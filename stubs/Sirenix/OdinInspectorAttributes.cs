// Stand-in for Sirenix Odin Inspector's attributes (Sirenix.OdinInspector, inspector-only, not rebuilt).
using System;

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// This stub has only two of Odin's sizes; Odin's enum also holds Large and Gigantic.
    /// </summary>
    public enum ButtonSizes
    {
        Small = 0,
        Medium = 22
    }

    public class BoxGroupAttribute : Attribute
    {
        public string GroupID;
        public bool ShowLabel;
        public bool CenterLabel;
        public float Order;

        public BoxGroupAttribute(string group, bool showLabel = true, bool centerLabel = false, float order = 0)
        {
            GroupID = group;
            ShowLabel = showLabel;
            CenterLabel = centerLabel;
            Order = order;
        }
    }

    public class FoldoutGroupAttribute : Attribute
    {
        public string GroupID;

        public FoldoutGroupAttribute(string groupName)
        {
            GroupID = groupName;
        }
    }

    public class TabGroupAttribute : Attribute
    {
        public string TabName;

        public TabGroupAttribute(string tab)
        {
            TabName = tab;
        }
    }

    public class ButtonAttribute : Attribute
    {
        public string Name;
        public int ButtonHeight;

        public ButtonAttribute()
        {
        }

        public ButtonAttribute(string name)
        {
            Name = name;
        }

        public ButtonAttribute(ButtonSizes size)
        {
            ButtonHeight = (int)size;
        }
    }

    /// <summary>
    /// In this stub the condition is only kept as a string; Odin's inspector resolves it against a
    /// member or expression to decide whether to draw the field.
    /// </summary>
    public class ShowIfAttribute : Attribute
    {
        public string Condition;
        public object Value;

        public ShowIfAttribute(string condition)
        {
            Condition = condition;
        }

        public ShowIfAttribute(string condition, object optionalValue)
        {
            Condition = condition;
            Value = optionalValue;
        }
    }

    public class HideIfAttribute : Attribute
    {
        public string Condition;

        public HideIfAttribute(string condition)
        {
            Condition = condition;
        }
    }

    public class InfoBoxAttribute : Attribute
    {
        public string Message;

        public InfoBoxAttribute(string message)
        {
            Message = message;
        }
    }

    public class LabelTextAttribute : Attribute
    {
        public string Text;

        public LabelTextAttribute(string text)
        {
            Text = text;
        }
    }

    public class MinValueAttribute : Attribute
    {
        public double MinValue;

        public MinValueAttribute(double minValue)
        {
            MinValue = minValue;
        }
    }

    public class ValueDropdownAttribute : Attribute
    {
        public string ValuesGetter;

        public ValueDropdownAttribute(string valuesGetter)
        {
            ValuesGetter = valuesGetter;
        }
    }

    public class ReadOnlyAttribute : Attribute
    {
    }

    public class RequiredAttribute : Attribute
    {
    }

    public class ShowInInspectorAttribute : Attribute
    {
    }

    public class HideReferenceObjectPickerAttribute : Attribute
    {
    }

    public class DisableInPrefabAssetsAttribute : Attribute
    {
    }
}
