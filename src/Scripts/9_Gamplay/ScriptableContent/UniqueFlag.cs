using UnityEngine;

// A flag of which a controller holds only one per category (a weapon, a skill, ...)
public class UniqueFlag : Flag
{
    [UniqueFlagCategory]
    public string category = "";

    public string GetCategory => category;
}

public class UniqueFlagCategoryAttribute : PropertyAttribute
{
}
