/*
 * Settings asset for floating damage numbers: number formats, size multipliers keyed by damage
 * amount and text colours keyed by damage type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DisplayDamageInfo : SingletonScriptableObject<DisplayDamageInfo>
{
    [Serializable]
    public class TextInfoByDamage
    {
        public float damage;
        public float sizeMultiplier = 1;
    }

    [Serializable]
    public class TextColorInfoByDamageType
    {
        [DamageType] 
        public int damageType;

        public Color color;
    }

    public bool horizontalOffsetDependOnPostion = true;
    public string damageFormat = "F0";
    public string healFormat = "F0";
    public List<TextInfoByDamage> textInfoByDamage = new List<TextInfoByDamage>();
    public List<TextColorInfoByDamageType> textColorInfoByDamageType = new List<TextColorInfoByDamageType>();

    public bool checkStatuFeedbackModifier;
    public bool stillShowIfZero;

    /// <summary>
    /// Treats textInfoByDamage as thresholds in ascending damage order. Damage at or below the
    /// first threshold uses its multiplier, damage above the last uses the last one, and damage in
    /// between is interpolated linearly. Example: entries (10, 1) and (50, 2) with damage 30 give
    /// lerpPercentage (30-10)/(50-10) = 0.5 and a multiplier of 1.5. An empty list gives 1.
    /// </summary>
    public float GetSizeMultiplier(float damage)
    {
        if (textInfoByDamage.Count == 0)
        {
            return 1;
        }

        if (textInfoByDamage.Count == 1)
        {
            return textInfoByDamage[0].sizeMultiplier;
        }

        for (int i = 0; i < textInfoByDamage.Count; i++)
        {
            if (damage <= textInfoByDamage[i].damage)
            {
                if (i == 0)
                {
                    return textInfoByDamage[i].sizeMultiplier;
                }

                float lerpPercentage = (damage - textInfoByDamage[i - 1].damage) /
                                       (textInfoByDamage[i].damage - textInfoByDamage[i - 1].damage);
                return Mathf.Lerp(textInfoByDamage[i - 1].sizeMultiplier, textInfoByDamage[i].sizeMultiplier,
                    lerpPercentage);
            }
        }

        return textInfoByDamage[textInfoByDamage.Count - 1].sizeMultiplier;
    }

    /// <summary>
    /// The first entry with a matching damage type wins; an unknown type falls back to white.
    /// </summary>
    public Color GetColor(int damageType)
    {
        Color defaultColor = Color.white;
        for (int i = 0; i < textColorInfoByDamageType.Count; i++)
        {
            if (textColorInfoByDamageType[i].damageType == damageType)
            {
                defaultColor = textColorInfoByDamageType[i].color;
                break;
            }
        }

        return defaultColor;
    }
}
