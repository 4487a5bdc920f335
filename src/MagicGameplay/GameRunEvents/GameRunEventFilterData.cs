/*
 * Reusable, serializable check blocks that event filters combine to accept or reject fields of a
 * GameRunEvent. Most blocks have a switch that accepts everything when off, and a mode that
 * decides how one value is compared with a configured list. For a single value, EXACTLY, ONE_OF
 * and ALL_OF all mean membership and NONE_OF means non-membership. Only the tag check in
 * CheckControllerParams gives the four modes different meanings, since there both sides are lists.
 * The number checks compare a value with thresholds, and the list variants combine several
 * thresholds with OR, or reject on any match under NONE_OF.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    /// <summary>
    /// Filters one controller by its type string and its tag list. Each part has its own switch and
    /// mode, and IsValid requires both to pass.
    /// </summary>
    [Serializable]
    public class CheckControllerParams
    {
        /// <summary>
        /// Matching modes reused by most blocks here; each block's IsValid decides what each mode
        /// means for it.
        /// </summary>
        [Serializable]
        public enum ECheckBehavior
        {
            EXACTLY,
            ONE_OF,
            NONE_OF,
            ALL_OF
        }

        public ECheckBehavior controllerTypeCheckBehavior = ECheckBehavior.ONE_OF;
        [ControllerTypes] public List<string> controllerTypes = new List<string>();
        public ECheckBehavior controllerTagsCheckBehavior = ECheckBehavior.ONE_OF;
        [ControllerTags] public List<string> controllerTags = new List<string>();

        /// <summary>
        /// When false, the matching part passes without being compared.
        /// </summary>
        public bool filterByControllerType;
        public bool filterByControllerTags;

        public bool IsValid(string controllerType, List<string> controllerTags)
        {
            return FilterControllerType(controllerType) && FilterControllerTags(controllerTags);
        }

        /// <summary>
        /// With type filtering off, any type passes, null included.
        /// </summary>
        private bool FilterControllerType(string controllerType)
        {
            bool result = true;

            if (filterByControllerType)
            {
                result = IsStringAmongList(controllerType, controllerTypes, controllerTypeCheckBehavior);
            }

            return result;
        }

        /// <summary>
        /// The parameter shadows the field: controllerTags is the controller's list and
        /// this.controllerTags is the configured one.
        /// </summary>
        private bool FilterControllerTags(List<string> controllerTags)
        {
            bool result = true;

            if (filterByControllerTags)
            {
                // Null controller tags fail whenever tag filtering is on, whatever the mode.
                if (controllerTags == null)
                    return false;

                switch (controllerTagsCheckBehavior)
                {
                    // Fails on the first configured tag the controller carries; an empty
                    // configured list passes.
                    case ECheckBehavior.NONE_OF:
                        result = true;
                        foreach (string tag in this.controllerTags)
                        {
                            if (controllerTags.Contains(tag))
                            {
                                result = false;
                                break;
                            }
                        }
                        break;
                    // Needs at least one shared tag, so an empty configured list always fails.
                    case ECheckBehavior.ONE_OF:
                        result = false;
                        foreach (string tag in this.controllerTags)
                        {
                            if (controllerTags.Contains(tag))
                            {
                                result = true;
                                break;
                            }
                        }
                        break;
                    // Needs equal counts and every configured tag present, in any order:
                    // configured [A, B] matches [B, A] but not [A, B, C].
                    case ECheckBehavior.EXACTLY:
                        result = this.controllerTags.Count == controllerTags.Count;
                        if (!result)
                            break;
                        foreach (string tag in this.controllerTags)
                        {
                            if (!controllerTags.Contains(tag))
                            {
                                result = false;
                                break;
                            }
                        }
                        break;
                    // Extra controller tags are allowed, so configured [A] passes [A, B]; an empty
                    // configured list passes any controller.
                    case ECheckBehavior.ALL_OF:
                        result = true;
                        foreach (string tag in this.controllerTags)
                        {
                            if (!controllerTags.Contains(tag))
                            {
                                result = false;
                                break;
                            }
                        }
                        break;
                    default:
                        result = false;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// A type string holds one value, so EXACTLY, ONE_OF and ALL_OF all mean membership. A null
        /// list fails in every mode, NONE_OF included.
        /// </summary>
        private bool IsStringAmongList(string value, List<string> list, ECheckBehavior checkBehavior)
        {
            if (list == null)
                return false;

            switch (checkBehavior)
            {
                case ECheckBehavior.NONE_OF:
                    return !list.Contains(value);
                case ECheckBehavior.EXACTLY:
                case ECheckBehavior.ONE_OF:
                case ECheckBehavior.ALL_OF:
                    return list.Contains(value);
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Checks a UniqueFlag's category against the configured categories, with the modes reduced to
    /// membership or non-membership.
    /// </summary>
    [Serializable]
    public class CheckUniqueFlagCategory
    {
        public bool filterByFlagCategory;
        public CheckControllerParams.ECheckBehavior filterBehavior;
        [UniqueFlagCategory]
        public List<string> flagCategories = new List<string>();

        public bool IsValid(UniqueFlag flag)
        {
            // A null flag fails even when category filtering is off.
            if (flag == null)
                return false;
            
            bool result = true;

            if (filterByFlagCategory)
            {
                switch (filterBehavior)
                {
                    case CheckControllerParams.ECheckBehavior.EXACTLY:
                    case CheckControllerParams.ECheckBehavior.ONE_OF:
                    case CheckControllerParams.ECheckBehavior.ALL_OF:
                        result = flagCategories.Contains(flag.GetCategory);
                        break;
                    case CheckControllerParams.ECheckBehavior.NONE_OF:
                        result = !flagCategories.Contains(flag.GetCategory);
                        break;
                    // A mode without a case leaves the result true.
                    default:
                        break;
                }
            }
            
            return result;
        }
    }
    
    /// <summary>
    /// Checks one element against specificElements. Subclasses override Contains to redefine
    /// equality, while IsValid's mode handling stays the same.
    /// </summary>
    [Serializable]
    public abstract class CheckList<T> where T : class
    {
        public bool filterBySpecificElement;
        public CheckControllerParams.ECheckBehavior specificCheckBehavior = CheckControllerParams.ECheckBehavior.ONE_OF;
        public List<T> specificElements = new List<T>();

        public bool IsValid(T element)
        {
            bool result = true;

            // With filtering off, every element passes, null included.
            if (filterBySpecificElement)
            {
                switch (specificCheckBehavior)
                {
                    case CheckControllerParams.ECheckBehavior.NONE_OF:
                        result = !Contains(element);
                        break;
                    case CheckControllerParams.ECheckBehavior.EXACTLY:
                    case CheckControllerParams.ECheckBehavior.ONE_OF:
                    case CheckControllerParams.ECheckBehavior.ALL_OF:
                        result = Contains(element);
                        break;
                    default:
                        result = false;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// The base lookup is List.Contains, which uses T's Equals: reference equality unless the
        /// type overrides it.
        /// </summary>
        public virtual bool Contains(T element)
        {
            return specificElements.Contains(element);
        }
    }
    
    /// <summary>
    /// Matches GameData by GUID when both sides implement IDatabaseSaved, and by name when a
    /// configured entry does not.
    /// </summary>
    [Serializable]
    public class CheckGUIDGameData : CheckList<GameData>
    {
        public override bool Contains(GameData element)
        {
            IDatabaseSaved iSave = element as IDatabaseSaved;
            // Elements without IDatabaseSaved, null included, fall back to the plain list lookup.
            if (iSave is null)
                return base.Contains(element);
            
            foreach (GameData s in specificElements)
            {
                // Entries and elements that test false, as null does, are skipped rather than
                // matched.
                if(!s)
                    continue;
                if(!element)
                    continue;
                
                // A configured entry without a GUID is compared with the element by name.
                IDatabaseSaved save = s as IDatabaseSaved;
                if (save is not null)
                {
                    if (save.GetGuid() == iSave.GetGuid())
                        return true;
                }else if (s.name == element.name)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Reference wrapper around an int, so that int lists can satisfy CheckList's class constraint.
    /// </summary>
    [Serializable]
    public class Integer
    {
        [SerializeField]
        public int value;

        public Integer(int value)
        {
            this.value = value;
        }
    }

    [Serializable]
    public class CheckIntList : CheckList<Integer>
    {
        /// <summary>
        /// Compares the wrapped values, because two Integer instances holding the same number are
        /// distinct references to List.Contains.
        /// </summary>
        public override bool Contains(Integer element)
        {
            foreach (Integer i in specificElements)
            {
                if (i.value == element.value)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Strict threshold test. With wantedCount 1, SUPERIOR passes 2 but not 1, INFERIOR passes 0
    /// but not 1, and EQUALS passes only 1.
    /// </summary>
    [Serializable]
    public class IntValueCheck
    {
        [Serializable]
        public enum ECheckType
        {
            EQUALS,
            SUPERIOR,
            INFERIOR
        }

        public ECheckType checkType;
        public int wantedCount = 1;

        public bool IsFullfilled(int amount)
        {
            switch (checkType)
            {
                case ECheckType.EQUALS:
                    return amount == wantedCount;
                case ECheckType.INFERIOR:
                    return amount < wantedCount;
                case ECheckType.SUPERIOR:
                    return amount > wantedCount;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Float form of IntValueCheck. EQUALS is an exact float comparison, so only a value identical
    /// to wantedCount passes.
    /// </summary>
    [Serializable]
    public class FloatValueCheck
    {
        [Serializable]
        public enum ECheckType
        {
            EQUALS,
            SUPERIOR,
            INFERIOR
        }

        public ECheckType checkType;
        public float wantedCount = 1;

        public bool IsFullfilled(float amount)
        {
            switch (checkType)
            {
                case ECheckType.EQUALS:
                    return amount == wantedCount;
                case ECheckType.INFERIOR:
                    return amount < wantedCount;
                case ECheckType.SUPERIOR:
                    return amount > wantedCount;
                default:
                    return false;
            }
        }
    }

    [Serializable]
    public class IntValueCheckList
    {
        public bool filterByInt;
        public CheckControllerParams.ECheckBehavior checkBehavior = CheckControllerParams.ECheckBehavior.ONE_OF;
        public List<IntValueCheck> intValueChecks = new List<IntValueCheck>();

        public bool IsValid(int value)
        {
            bool result = true;

            if (filterByInt)
            {
                // NONE_OF starts true and fails on the first passing check. Every other mode
                // starts false and turns true once any check passes, so EXACTLY and ALL_OF act
                // like ONE_OF. With checks SUPERIOR 5 and INFERIOR 2, the value 7 gives true under
                // ONE_OF and false under NONE_OF. An empty list gives true only under NONE_OF.
                result = checkBehavior == CheckControllerParams.ECheckBehavior.NONE_OF;
                foreach (IntValueCheck valueCheck in intValueChecks)
                {
                    bool isValid = valueCheck.IsFullfilled(value);

                    if (isValid && checkBehavior == CheckControllerParams.ECheckBehavior.NONE_OF)
                    {
                        result = false;
                        break;
                    }

                    result = result || isValid;
                }
            }

            return result;
        }
    }
    
    [Serializable]
    public class FloatValueCheckList
    {
        public bool filterByFloat;
        public CheckControllerParams.ECheckBehavior checkBehavior = CheckControllerParams.ECheckBehavior.ONE_OF;
        public List<FloatValueCheck> floatValueChecks = new List<FloatValueCheck>();

        public bool IsValid(float value)
        {
            bool result = true;

            if (filterByFloat)
            {
                // Same combination rule as IntValueCheckList, applied to float thresholds.
                result = checkBehavior == CheckControllerParams.ECheckBehavior.NONE_OF;
                foreach (FloatValueCheck valueCheck in floatValueChecks)
                {
                    bool isValid = valueCheck.IsFullfilled(value);

                    if (isValid && checkBehavior == CheckControllerParams.ECheckBehavior.NONE_OF)
                    {
                        result = false;
                        break;
                    }

                    result = result || isValid;
                }
            }

            return result;
        }
    }

    [Serializable]
    public class CheckStringList : CheckList<string>
    {
    }

    [Serializable]
    public class CheckFlag : CheckList<Flag>
    {
    }

    [Serializable]
    public class CheckBuyableItem : CheckList<BuyableItem>
    {
    }

    /// <summary>
    /// Dialogs match by UniqueID, not by reference.
    /// </summary>
    [Serializable]
    public class CheckDialog : CheckList<DialogData>
    {
        public override bool Contains(DialogData element)
        {
            foreach (DialogData dialog in specificElements)
            {
                if (dialog.UniqueID == element.UniqueID)
                    return true;
            }

            return false;
        }
    }

    [Serializable]
    public class CheckCharacterDialog : CheckList<CharacterDialogData>
    {
    }
    
    /// <summary>
    /// Evaluates the assets of a RandomList. Entries that are not T are skipped, and each subclass
    /// decides through IsElementValid whether a remaining entry counts.
    /// </summary>
    [Serializable]
    public abstract class CheckRandomList<T> where T : ScriptableObject
    {
        public bool checkFromRandomList;
        public ECheckRandomListBehavior behavior;

        public RandomList randomList;
        
        /// <summary>
        /// Threshold used only by the two counting modes.
        /// </summary>
        public int wantedNumber;

        public abstract bool IsElementValid(T randomListElement);

        public bool IsValid(T item)
        {
            bool result = true;

            if (checkFromRandomList)
            {
                List<ScriptableObject> allElements = new List<ScriptableObject>();
                // A null randomList leaves allElements empty, so ONE_OF and SUPERIOR_EQUALS fail
                // while NONE_OF and INFERIOR_EQUALS pass.
                randomList?.FillAllAssetsAsGameData(ref allElements);
                // A behaviour without a case leaves the result true.
                switch (behavior)
                {
                    // Handed to AllElementsAreValid, which rejects unless a subclass overrides it.
                    case ECheckRandomListBehavior.ALL:
                        result = AllElementsAreValid(allElements);
                        break;
                    case ECheckRandomListBehavior.NONE_OF:
                        result = true;
                        foreach (ScriptableObject element in allElements)
                        {
                            T data = element as T;
                            if (data is null)
                                continue;
                            // Rejects on the first valid entry; a list with no T entries passes.
                            if (IsElementValid(data))
                            {
                                result = false;
                                break;
                            }
                        }
                        break;
                    case ECheckRandomListBehavior.ONE_OF:
                        result = false;
                        foreach (ScriptableObject element in allElements)
                        {
                            T data = element as T;
                            if (data is null)
                                continue;
                            if (IsElementValid(data))
                            {
                                result = true;
                                break;
                            }
                        }
                        break;
                    // Counts valid entries and exits early. With wantedNumber 2 and three valid
                    // entries, SUPERIOR_EQUALS turns true at the second entry and INFERIOR_EQUALS
                    // turns false at the third. The count is compared only after a valid entry, so
                    // with no valid entries SUPERIOR_EQUALS stays false, even for wantedNumber 0.
                    case ECheckRandomListBehavior.SUPERIOR_EQUALS:
                    case ECheckRandomListBehavior.INFERIOR_EQUALS:
                        int currentQuantity = 0;
                        result = behavior == ECheckRandomListBehavior.INFERIOR_EQUALS;
                        for (int i = 0; i < allElements.Count; i++)
                        {
                            T actionLoops = allElements[i] as T;
                            if (actionLoops is null)
                                continue;
                            if (IsElementValid(actionLoops))
                            {
                                currentQuantity++;
                                if (behavior == ECheckRandomListBehavior.SUPERIOR_EQUALS && currentQuantity >= wantedNumber)
                                {
                                    result = true;
                                    break;
                                }

                                if (behavior == ECheckRandomListBehavior.INFERIOR_EQUALS &&
                                    currentQuantity > wantedNumber)
                                {
                                    result = false;
                                    break;
                                }
                            }
                        }
                        break;
                }
            }

            return result;
        }

        public virtual bool AllElementsAreValid(List<ScriptableObject> allElements)
        {
            return false;
        }
    }

    /// <summary>
    /// Applies CheckList's mode logic to value types such as enums, where List.Contains compares by
    /// value.
    /// </summary>
    [Serializable]
    public abstract class CheckEnum<T> where T : struct, IConvertible
    {
        public bool filterBySpecificElement;
        public CheckControllerParams.ECheckBehavior specificCheckBehavior = CheckControllerParams.ECheckBehavior.ONE_OF;
        public List<T> specificElements = new List<T>();

        public bool IsValid(T element)
        {
            bool result = true;

            if (filterBySpecificElement)
            {
                switch (specificCheckBehavior)
                {
                    case CheckControllerParams.ECheckBehavior.NONE_OF:
                        result = !Contains(element);
                        break;
                    case CheckControllerParams.ECheckBehavior.EXACTLY:
                    case CheckControllerParams.ECheckBehavior.ONE_OF:
                    case CheckControllerParams.ECheckBehavior.ALL_OF:
                        result = Contains(element);
                        break;
                    default:
                        result = false;
                        break;
                }
            }

            return result;
        }

        public virtual bool Contains(T element)
        {
            return specificElements.Contains(element);
        }
    }

    /// <summary>
    /// Filters an int collectible type with its own two-mode enum; any other mode value fails.
    /// </summary>
    [Serializable]
    public class CheckCollectibleType
    {
        public enum ECheckBehavior
        {
            ONE_OF,
            NONE_OF
        }
        
        public bool filterByCollectibleType;
        public ECheckBehavior checkBehavior;
        /// <summary>
        /// Configured collectible ids: ONE_OF passes the listed ids and NONE_OF passes all others.
        /// </summary>
        [Collectible] public List<int> collectibleTypes = new List<int>();

        public bool IsValid(int collectibleType)
        {
            bool result = true;

            if (filterByCollectibleType)
            {
                switch(checkBehavior)
                {
                    case ECheckBehavior.ONE_OF:
                        result = collectibleTypes.Contains(collectibleType);
                        break;
                    case ECheckBehavior.NONE_OF:
                        result = !collectibleTypes.Contains(collectibleType);
                        break;
                    default:
                        result = false;
                        break;
                }
            }

            return result;
        }
    }

    [Serializable]
    public class CheckOriginAsStatus
    {
        public enum EBehavior
        {
            ANY,
            SPECIFIC
        }
        
        public bool checkOriginIsStatus;
        public EBehavior checkBehavior;
        public CheckGUIDGameData checkSpecificStatus = new CheckGUIDGameData();

        /// <summary>
        /// When disabled, any source passes. When enabled, the source must be a
        /// GenericStatusBehavior: ANY accepts every status, and SPECIFIC checks its status data
        /// through checkSpecificStatus. That check accepts everything while its own
        /// filterBySpecificElement is off.
        /// </summary>
        public bool IsValid(object source)
        {
            if (!checkOriginIsStatus)
                return true;
            
            if (source is null)
                return false;

            GenericStatusBehavior status = source as GenericStatusBehavior;

            if (status != null)
            {
                switch (checkBehavior)
                {
                    case EBehavior.ANY:
                        return true;
                    case EBehavior.SPECIFIC:
                        return checkSpecificStatus.IsValid(status.MyStatuData);
                    default:
                        return false;
                }
            }

            return false;
        }
    }
}
