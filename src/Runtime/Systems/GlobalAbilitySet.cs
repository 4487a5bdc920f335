/*
 * Gives static access, through the singleton, to one AbilitySet and one OverideSet per ability
 * enum type. OnEnable builds both sets and hooks the ability set to OnQuitCurrentMap. Leaving a
 * map therefore re-enables every ability, while overrides stay until InitOverideSet is called.
 */
using Magic.Helpers;
using UnityEngine;

public class GlobalAbilitySet<AbilityType> : SingletonNoEdit<GlobalAbilitySet<AbilityType>>
{

    /// <summary>
    /// Computed once per closed generic type from the enum's values. AbilitySet uses only its
    /// length, while OverideSet uses its values as keys.
    /// </summary>
    public static int[] allAbilityValues = System.Enum.GetValues(typeof(AbilityType)) as int[];

    AbilitySet<AbilityType> abilities;
    OverideSet<AbilityType> overidesAbilities;

    void OnEnable()
    {
        abilities = new AbilitySet<AbilityType>();
        abilities.InitAbilitySet();
        EventManager.AddListener(EventList.VoidEvent.OnQuitCurrentMap, abilities.InitAbilitySet);

        overidesAbilities = new OverideSet<AbilityType>();
        overidesAbilities.InitOverideSet();
    }

    void OnDisable()
    {
        EventManager.RemoveListener(EventList.VoidEvent.OnQuitCurrentMap, abilities.InitAbilitySet);
    }

    public static void InitAbilitySet()
    {
        singleton.abilities.InitAbilitySet ();
    }

    /// <summary>
    /// EnableAbility and SetOveride do nothing before OnEnable has built the sets. The other
    /// wrappers call straight through and throw NullReferenceException if the sets are missing.
    /// </summary>
    public static void EnableAbility(int type, bool enable)
    {
        if (singleton.abilities != null)
        {
            singleton.abilities.EnableAbility(type, enable);
        }
    }

    public static bool IsAbilityAvailable(int type)
    {
        return singleton.abilities.IsAbilityAvailable(type);
    }



    public static void InitOverideSet()
    {
        singleton.overidesAbilities.InitOverideSet();
    }

    public static void SetOveride(int type, int overideType)
    {
        if (singleton.overidesAbilities != null)
        {
            singleton.overidesAbilities.SetOveride(type, overideType);
        }
    }

    public static bool IsAbilityOveride(int type)
    {
        return singleton.overidesAbilities.IsOveride (type);
    }

    public static int GetOverideType(int type)
    {
        return singleton.overidesAbilities.GetOveride(type);
    }

}
