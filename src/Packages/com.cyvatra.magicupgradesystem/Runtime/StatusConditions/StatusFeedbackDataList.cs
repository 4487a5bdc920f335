/*
 * Holds the feedback settings of statuses, indexed by a status feedback number, together with the
 * default damage asset. Callers look up one entry with GetFeedbackSettings, or ask for the damage
 * visual that a list of applied statuses gives. Each entry turns its icon, VFX and damage visual
 * parts on by its own flag. Icons are taken from the pool and set up with their status, while VFX
 * are an updatable action group started and stopped against a caller.
 */
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using UnityEngine.VFX;

// Feedbacks of the status (icon, vfx, damage text), chosen by GenericStatusData.statuFeedback
public class StatusFeedbackDataList : SingletonSerializedScriptableObject<StatusFeedbackDataList>
{
    public MagicAsset defaultDamageAsset;

    public List<StatuFeedbackSettings> allFeedbacks = new List<StatuFeedbackSettings>();

    /// <summary>
    /// Out of range indexes, negative ones included, give null rather than throwing.
    /// </summary>
    public StatuFeedbackSettings GetFeedbackSettings(int statuFeedback)
    {
        if (statuFeedback < 0 || statuFeedback >= allFeedbacks.Count)
        {
            return null;
        }
        return allFeedbacks[statuFeedback];
    }

    // The damage visual of the last applied status that modifies it
    public DamageVisualSettings GetDamageVisualSettingsFromStatus(List<int> statusApplied)
    {
        // Walks from the end so the last applied status wins. For example, with applied [0, 3] and
        // both entries using the modifier, entry 3's settings are returned. Gives null when no
        // entry uses the modifier.
        for (int i = statusApplied.Count - 1; i >= 0; i--)
        {
            StatuFeedbackSettings settings = GetFeedbackSettings(statusApplied[i]);
            if (settings != null && settings.useDamageVisualModifier)
            {
                return settings.damageVisualSettings;
            }
        }
        return null;
    }

    [System.Serializable]
    public class StatuFeedbackSettings
    {
        public string name;

        public bool useIcon;
        public IconSettings iconSettings = new IconSettings();

        public bool useVFX;
        public VFXFeedbackSettings VFXSettings = new VFXFeedbackSettings();

        /// <summary>
        /// Read by GetDamageVisualSettingsFromStatus, which skips entries where it is off.
        /// </summary>
        public bool useDamageVisualModifier;
        public DamageVisualSettings damageVisualSettings = new DamageVisualSettings();
    }

    [System.Serializable]
    public class IconSettings
    {
        public MagicAsset iconAsset;
        public Sprite icon;
        public float size = 1;
        public bool displayStackCount;

        public StatuFeedbackIconBehaviour InstantiateIcon(GenericStatusBehavior status, Vector2 offset, Transform parent)
        {
            // Item1 of the pool result is the spawned object. GetComponent does not search
            // children, so the icon component must be on the spawned root.
            StatuFeedbackIconBehaviour iconBehaviour = PoolManager.Instantiate(iconAsset, parent).Item1.GetComponent<StatuFeedbackIconBehaviour>();
            iconBehaviour.Setup(status, this, offset);
            return iconBehaviour;
        }
    }

    [System.Serializable]
    public class VFXFeedbackSettings
    {
        public UpdatableGameActionGroup updatable = new UpdatableGameActionGroup();
        public bool updateStacksInUpdatable;
        public string stacksVFXParam = "Stacks";
        public bool displayFxIfNoStacks = true;

        public void StartVFX(MonoBehaviour caller)
        {
            updatable.StartAll(caller);
        }

        public void StopVFX(MonoBehaviour caller)
        {
            updatable.StopAll(caller);
        }

        /// <summary>
        /// Gives null when the group has no spawn-loop params for this caller, when those params
        /// have no instance yet, or when no VisualEffect is under the instance.
        /// </summary>
        public VisualEffect GetFirstEffectOfUpdatable(MonoBehaviour caller)
        {
            SpawnFxLoopUpdatableAction.SpawnFxLoopLocalParams param = updatable.GetFirstParam<SpawnFxLoopUpdatableAction.SpawnFxLoopLocalParams>(caller);
            return param != null && param.instance != null ? param.instance.GetComponentInChildren<VisualEffect>() : null;
        }
    }

    [System.Serializable]
    public class DamageVisualSettings
    {
        public bool changeColor;
        public Color color = Color.white;
        public bool changeSize;
        public float sizeMultiplier = 1;
        public GameAction[] onHitAdditionalAction = new GameAction[0];
    }
}
