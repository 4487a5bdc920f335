/*
 * Abstract add-on data attached to an attack-set group, with hooks for choosing the group, using
 * it, and before and after a hit. Subclasses implement the usability check, use and choose. The
 * three-argument choose overload falls back to the one-argument version and ignores the index and
 * the callback. The hit hooks do nothing by default.
 */
using UnityEngine;
using Magic.Helpers;
using System;

[System.Serializable]
public abstract class AttackSetGroupAdditionalData : GameData
{
    [I2Term]
    public string modifierName;
    [NonSerialized]
    public float valueModifier;

    public abstract bool CanUse(MagicCustomController controller);

    public abstract void OnUse(MagicCustomController controller);

    public abstract void OnChoose(MagicCustomController controller);

    public virtual void OnChoose(MagicCustomController controller, int indexWeapon, System.Action onOverrideDone)
    {
        OnChoose(controller);
    }

    public virtual void OnBeforeHit(MagicCustomController controller, DamageReceiver receiver)
    {

    }

    public virtual void OnHit(MagicCustomController controller, DamageReceiver receiver, FightCollider atkCol)
    {

    }

    public virtual string GetModifierName(MagicCustomController controller)
    {
        // A missing term gives a fixed placeholder text. Otherwise valueModifier is reset to 1 and
        // the localized term is returned.
        if (string.IsNullOrEmpty(modifierName))
        {
            return "Unknow modifier name";
        }
        else
        {
            valueModifier = 1f;
            return I2.Loc.LocalizationManager.GetTermTranslation(modifierName);
        }
    }

    public virtual bool CanShow()
    {
        return false;
    }
}
