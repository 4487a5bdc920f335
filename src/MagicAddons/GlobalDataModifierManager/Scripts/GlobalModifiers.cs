/*
 * Defines a data asset of global modifiers that alter registered variables and random-list
 * entries. VariableModifier pairs a variable name with a float, int or bool operation and with
 * controller and variable filters. The asset's CheckFilter passes when any entry accepts a
 * controller and handle. ComputeValue applies an entry's operation, chosen by the handle's value
 * type. RandomListModifier holds optional operations on entry weight, zero chance, active state
 * and counts, gated by tags. The static VariableList is the registry for type lookup and the
 * editor dropdown. The extension matches modifiers by guid or by reference.
 */
using Magic.Gameplay;
using Magic.Gameplay.GameRunEvents;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utilities.IO;
using static GlobalDataModifier;

public class GlobalDataModifier : GameData,IDatabaseSaved
{
    /// <summary>
    /// One registered variable: name is both the lookup key for GetVariableType and the stored
    /// dropdown value, and className appears only in the dropdown label.
    /// </summary>
    public struct VariableInfo
    {
        public string name;
        public Type variableType;
        public string variableName;
        public string className;
    }

    /// <summary>
    /// Identity returned by GetGuid and compared in ContainsModifier; it is serialized but hidden,
    /// so it persists with the asset without being edited by hand.
    /// </summary>
    [HideInInspector,SerializeField] string guid;
    /// <summary>
    /// Shared by all instances and created lazily by VariableList.
    /// </summary>
    static List<VariableInfo> _VariableList;
    [InfoBox("For creator: Tag your variable you want to modifier at will with attribute @GlobalDataModifierVariable()")]
    public List<VariableModifier> modifiers;
    public List<RandomListModifier> randomListModifiers;
    [Tooltip("Set modifier as permanent, this modifier will be saved between run.")]
    public bool permanentModifier;

    public bool modifierIsTemporary;
    public int nbMaxEvent = 1;

    [Magic.Gameplay.GameRunEvents.GameRunEvent]
    public string eventToListen;

    public List<GameRunEventFilterData> eventFilters = new List<GameRunEventFilterData>();
    public bool removeModifierOnLevelEnd;
    public string GetGuid()
	{
        return guid;
	}
    /// <summary>
    /// Creates the list on first access, so callers can register variables without null checks.
    /// </summary>
    public static List<VariableInfo> VariableList {
        get {
            if (_VariableList == null)
            {
                _VariableList = new();
            }
            return _VariableList;
        }
    }

    /// <summary>
    /// Linear search by registered name that returns null when nothing matches; it reads
    /// _VariableList directly, so VariableList must have been accessed at least once first.
    /// </summary>
    public static Type GetVariableType(string variableName)
    {
        for (int i = 0; i < _VariableList.Count; i++)
        {
            if (_VariableList[i].name == variableName)
                return _VariableList[i].variableType;
        }
        return null;
    }
    public string usualName;
    public string UsualName {
        get 
        {
            // Falls back to the Unity object name when usualName is null or empty.
            if (usualName == null || string.Empty == usualName)
                return this.name;
            return usualName; 
        }
    }
    public string description;

    [Tooltip("Dont use it in save")]
    public bool isRuntimeTemporary;

    /// <summary>
    /// Passes as soon as one variable modifier accepts the controller and handle, and returns false
    /// for an empty modifiers list.
    /// </summary>
    public bool CheckFilter<T>(MagicCustomController controller,  Handle<T> handle) where T : struct
	{
        
        for (int i = 0; i < modifiers.Count; i++)
		{
            if (modifiers[i].CheckFilter(controller, handle))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Only the first Float or Int modifier is formatted before the method returns; Bool entries
    /// are skipped, and a list with no numeric entry yields an empty string.
    /// </summary>
    public string GetValueAsString()
    {
        foreach (var variableModifier in modifiers)
        {
            string suffix = "";
            switch (variableModifier.variableType)
            {
                case VariableModifier.VariableType.Float:
                    // Only strictly positive values get a plus, since negatives carry their own
                    // minus; for example, Percent 15 gives "+15%", and Addition -2.6 gives "-3"
                    // after F0 rounding.
                    string floatSign = variableModifier.floatVariable.value > 0f ? "+" : "";
                    suffix = variableModifier.floatVariable.operation == NumericOperation.Percent ? "%" : "";
                    return floatSign + variableModifier.floatVariable.value.ToString("F0") + suffix;
                case VariableModifier.VariableType.Int:
                    // Percent shows floatValue and other operations show intValue, so Addition
                    // with intValue 3 gives "+3", and Percent 12.5 gives "+12.5%".
                    float intShownValue = variableModifier.intVariable.operation == NumericOperation.Percent ? variableModifier.intVariable.floatValue : variableModifier.intVariable.intValue;
                    string intSign = intShownValue > 0f ? "+" : "";
                    suffix = variableModifier.intVariable.operation == NumericOperation.Percent ? "%" : "";
                    return intSign + intShownValue.ToString() + suffix;
            }
        }
        return "";
    }

    [Serializable]
    public class FloatVariableOperation
    {
        public NumericOperation operation;
        public float value;
        [InfoBox("Apply operation to default value instead of current value")]
        public bool applyToDefaultValue = true;
        /// <summary>
        /// For Percent with default 10, current 12 and value 20, the result is 12 + 10*0.2 = 14
        /// when applied to the default, and 12 + 12*0.2 = 14.4 otherwise; repeated Percent
        /// applications add the same amount each time only in the default mode.
        /// </summary>
        public float ApplyOperation(float defaultValue, float currentValue)
        {
            switch (operation)
            {
                case NumericOperation.Addition:
                    return currentValue + value;
                case NumericOperation.Percent:
                    if (applyToDefaultValue)
                    {
                        return currentValue + defaultValue * (value / 100f);
                    }
                    else
                    {
                        return currentValue + currentValue * (value / 100f);
                    }
                case NumericOperation.Set:
                    // Set ignores both inputs and returns the configured value.
                    return value;
                // Moves the value by a share of its distance to 1; with current 0.3 and value 50,
                // applied to current, the result is 0.3 + 0.7*0.5 = 0.65.
                case NumericOperation.PercentAddedToOneMinusVar:
                    if(applyToDefaultValue)
                    {
                        return currentValue + ((1f - defaultValue) * (value / 100f));
                    }
                    else
                    {
                        return currentValue + ((1f - currentValue) * (value / 100f));
                    }
                default:
                    return currentValue;
            }
        }
    }
    [Serializable]
    public class IntVariableOperation
    {
        /// <summary>
        /// floatValue feeds the percent modes, and intValue feeds Addition and Set.
        /// </summary>
        public NumericOperation operation;
        public float floatValue;
        public int intValue;
        [InfoBox("Apply operation to default value instead of current value")]
        public bool applyToDefaultValue = true;
        public int ApplyOperation(int defaultValue, int currentValue)
        {
            switch (operation)
            {
                case NumericOperation.Addition:
                    return currentValue + intValue;
                case NumericOperation.Percent:
                    if (applyToDefaultValue)
                    {
                        // The percent part is cast to int, truncating toward zero; with default 7
                        // and floatValue 50, (int)3.5 adds 3.
                        return currentValue + (int)(defaultValue * (floatValue / 100f));
                    }
                    else
                    {
                        return currentValue +(int)(currentValue * (floatValue / 100f));
                    }
                case NumericOperation.Set:
                    return intValue;
                case NumericOperation.PercentAddedToOneMinusVar:
                    if(applyToDefaultValue)
                    {
                        // With an int default of 3 and floatValue 50, the added part is (int)((1 -
                        // 3)*0.5) = -1.
                        return currentValue + (int)((1f - defaultValue) * (floatValue / 100f));
                    }
                    else
                    {
                        return currentValue + (int)((1f - currentValue) * (floatValue / 100f));
                    }
                default:
                    return currentValue;
            }
        }
    }

    [Serializable]
    public class BoolVariableOperation
    {
        public bool boolValue;
    }
    [Serializable]
    public class VariableModifier
    {
        public enum VariableType
        {
            Float,
            Int,
            Bool,
        }

        public string touchedVariable;
        public VariableType variableType;

        public FloatVariableOperation floatVariable;
        public IntVariableOperation intVariable;
        public BoolVariableOperation boolVariable;

        [Tooltip("only apply on controller with desired type")]
        [RegisterControllerCategory]
        public List<string> controllerTypeFilter = new();

        [Tooltip("only apply on controller with desired Tag")]
        [ControllerTags]
        public List<string> controllerTagsFilter = new();

        [Tooltip("only apply on controller without desired Tag")]
        [ControllerTags]
        public List<string> excludeControllerTagsFilter = new();

        [Tooltip("only apply on controller with desired flag")]
        public List<Flag> controllerFlagsFilter;

        [Tooltip("only apply on handle variable with with desired Tag")]
        [VariableTag]
        public List<string> variableTagsFilter = new();

        [Tooltip("only apply on handle variable without desired Tag")]
        [VariableTag]
        public List<string> excludeVariableTagsFilter = new();
        /// <summary>
        /// Sets variableType from the registered System type name (float to Float, int to Int, bool
        /// to Bool), and leaves it unchanged for other types; touchedVariable must be registered,
        /// because a null type has no Name.
        /// </summary>
        void OnVariableChange()
        {
            var typeName = GetVariableType(touchedVariable).Name;

            switch (typeName)
            {
                case nameof(Single):
                    {
                        variableType = VariableType.Float;
                        break;
                    }
                case nameof(Int32):
                    {
                        variableType = VariableType.Int;
                        break;
                    }
                case nameof(Boolean):
                    {
                        variableType = VariableType.Bool;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

        }


        /// <summary>
        /// Builds the editor dropdown: each label reads "name  (className)", while the stored value
        /// is the bare name that GetVariableType looks up.
        /// </summary>
        System.Collections.IEnumerable GetVariablesName()
        {
            ValueDropdownList<string> valueDropdownList = new ValueDropdownList<string>();

            for (int i = 0; i < VariableList.Count; i++)
            {
                valueDropdownList.Add(new ValueDropdownItem<string>(string.Format("{0}  ({1})",VariableList[i].name, VariableList[i].className), VariableList[i].name));

            }


            return valueDropdownList;
        }

        /// <summary>
        /// Every filter must pass: an empty type list accepts any controller type, otherwise one
        /// match is enough; every required tag, flag and variable tag must be present, and no
        /// excluded one may be. controllerFlagsFilter has no initializer, so it must be non-null
        /// before this runs.
        /// </summary>
        public bool CheckFilter<T>(MagicCustomController controller, Handle<T> handle) where T : struct
		{
            var controllerTypeCheck = controllerTypeFilter.Count == 0;
            for (int i = 0; i < controllerTypeFilter.Count; i++)
            {
                if(controllerTypeFilter[i] == controller.controllerType)
				{
                    controllerTypeCheck = true;
                    continue;
				}
            }
            if(!controllerTypeCheck)
                return false;

            for (int i = 0; i < controllerTagsFilter.Count; i++)
            {
                if(!controller.ContainsTag(controllerTagsFilter[i]))
                    return false;
            }
            for (int i = 0; i < excludeControllerTagsFilter.Count; i++)
            {
                if(controller.ContainsTag(excludeControllerTagsFilter[i]))
                    return false;
            }

            for (int i = 0; i < controllerFlagsFilter.Count; i++)
            {
                if(!controller.ContainsFlag(controllerFlagsFilter[i]))
                    return false;
            }

            for (int i = 0; i < variableTagsFilter.Count; i++)
            {
                if(!handle.ContainsVariableTag(variableTagsFilter[i]))
                    return false;
            }
            for (int i = 0; i < excludeVariableTagsFilter.Count; i++)
            {
                if(handle.ContainsVariableTag(excludeVariableTagsFilter[i]))
                    return false;
            }


			return true;
		}

        /// <summary>
        /// Compute value ignoring Check causing perf issues
        /// </summary>
        internal T ComputeValue<T>(T resValue, Handle<T> handle) where T : struct
		{
            // Dispatches on the handle's runtime value type, boxing and unboxing through object so
            // that the generic T reaches the typed operations. Any other type returns the handle's
            // default value and discards resValue.
            if(handle.HandleType == typeof(float))
            {
                return (T)(object)(floatVariable.ApplyOperation((float)(object)handle.defaultValue, (float)(object)resValue));
            }
            else if (handle.HandleType == typeof(int))
            {
                return (T)(object)(intVariable.ApplyOperation((int)(object)handle.defaultValue,(int)(object)resValue));
            }
            else if (handle.HandleType == typeof(bool))
            {
                // A bool modifier replaces the value outright and uses neither the default nor
                // resValue.
                return (T)(object)(boolVariable.boolValue);
            }

            return handle.defaultValue;
        }
	}
	/// <summary>
	/// Operations shared by the float and int variable blocks and the random-list parameters; a
	/// value outside these cases leaves the current value unchanged.
	/// </summary>
	public enum NumericOperation
	{
		Addition,
		Percent,
		Set,
		PercentAddedToOneMinusVar,
	}

    [Serializable]
    public class RandomListModifier
    {
        public bool changeWeight;
        [ShowIf(nameof(changeWeight))]
        public FloatVariableOperation weightChangeParameters;

		public bool changeChancesToBeZero;

		[ShowIf(nameof(changeChancesToBeZero))]
		public FloatVariableOperation chancesToBeZeroParameters;

		public bool changeActiveState;

		[ShowIf(nameof(changeActiveState))]
		public BoolVariableOperation newActiveState;

		public bool changeMinCount;

		[ShowIf(nameof(changeMinCount))]
		public IntVariableOperation minCountChangeParameters;

		public bool changeMaxCount;

		[ShowIf(nameof(changeMaxCount))]
		public IntVariableOperation maxCountChangeParameters;


		[Tooltip("Only apply on random list entry with desired Tag")]
		[RandomListTags]
		public List<string> randomListTagFilter = new();
		/// <summary>
		/// Every listed tag must be on the entry, so an empty filter accepts every entry.
		/// </summary>
		public bool CheckFilter(ObjectContainer randomListItem)
		{

			for (int i = 0; i < randomListTagFilter.Count; i++)
			{
				if (!randomListItem.ContainsTag(randomListTagFilter[i]))
					return false;
			}
			return true;
		}
	}
}

/// <summary>
/// Marker attribute with no members, where only its presence on a variable matters.
/// </summary>
public class GlobalDataModifierVariableAttribute : Attribute
{

}
public static class GlobalDataModifierExtensions {
    /// <summary>
    /// Matches on an equal guid or on the same reference and skips null entries, while a null list
    /// or modifier returns false; two assets that both have a null guid also compare equal, since
    /// null == null.
    /// </summary>
    public static bool ContainsModifier(this List<GlobalDataModifier> modifiers, GlobalDataModifier modifier) {
        if (modifiers == null || modifier == null)
            return false;
        foreach (var item in modifiers)
        {
			if (item != null)
			{
				if (modifier.GetGuid() == item.GetGuid() || modifier == item)
					return true;
			}
		}
        return false;
    }
}
