/*
 * Mirrors a StatusBehavior's active statuses as feedback: HUD entries through an
 * EffectFeedbackUIManager, plus per-status icons and VFX chosen from StatusFeedbackDataList
 * settings. On enable it subscribes to the manager's add, stack-change and remove events and
 * replays them for statuses already present. On disable it returns pooled icons, clears its
 * tracking and unsubscribes. CurrentFeedbackInfos holds each status's icon, settings and
 * stack-driven VFX, and currentStatusFeedback keeps the same statuses in insertion order so
 * GetIndexOfStatus returns a slot. On awake it registers itself as the manager's FeedbackHandler.
 */
using System.Collections.Generic;
using Magic.Helpers;
using Sirenix.OdinInspector;

public class StatusFeedbackHandler : MagicBehavior, IOnAwake, IOnEnable, IOnDisable
{
    //Link
    public StatusBehavior statusManager;
    public EffectFeedbackUIManager UIManager { get; set; }

    /// <summary>
    /// Keyed by status; AddFeedback returns early on an existing key, so each status has at most
    /// one entry, and it is removed together with its list entry.
    /// </summary>
    public Dictionary<GenericStatusBehavior,StatusFeedbackInfo> CurrentFeedbackInfos { get; private set; } = new Dictionary<GenericStatusBehavior, StatusFeedbackInfo>(3);

    /// <summary>
    /// Holds the same statuses as CurrentFeedbackInfos, in the order they were added;
    /// DisplayVFXFeedbacks walks this list and indexes the dictionary with it, so the two must stay
    /// in step.
    /// </summary>
    private List<GenericStatusBehavior> currentStatusFeedback = new List<GenericStatusBehavior>();

    public void OnAwake()
    {
        statusManager.FeedbackHandler = this;
    }

    public void OnEnableBehavior() {
        statusManager.OnStatusAdded += OnStatusAdded;
        statusManager.OnStatusStackChanged += OnStatusStackChanged;
        statusManager.OnStatusRemoved += OnStatusRemoved;
        // Replays add and then stack change for statuses that were active before enable, so their
        // icons, VFX and stack counts catch up.
        foreach (GenericStatusBehavior status in statusManager.AllEffects)
        {
            OnStatusAdded(status);
            OnStatusStackChanged(status);
        }
    }

    public void OnDisableBehavior() {
        //Cleans currentFeedbackInfos
        foreach (KeyValuePair<GenericStatusBehavior,StatusFeedbackInfo> statusValue in CurrentFeedbackInfos)
        {
            // Icons are pooled objects, so each is returned to the pool before the dictionary is
            // cleared.
            if (statusValue.Value.iconBehaviour != null)
            {
                Magic.Packages.MagicLoading.Runtime.Loading.PoolManager.Release(statusValue.Value.iconBehaviour.GetComponent<Magic.Packages.MagicLoading.Runtime.Loading.PooledObject>());
            }
        }

        CurrentFeedbackInfos.Clear();
        currentStatusFeedback.Clear();

        
        statusManager.OnStatusAdded -= OnStatusAdded;
        statusManager.OnStatusStackChanged -= OnStatusStackChanged;
        statusManager.OnStatusRemoved -= OnStatusRemoved;
    }

    public int GetIndexOfStatus(GenericStatusBehavior status)
    { 
        // Returns -1 for a status that has no tracked feedback.
        return currentStatusFeedback.IndexOf(status);
    }

    //Evenement de status
    void OnStatusAdded(GenericStatusBehavior status) {
        // The UI manager is looked up lazily, and only when the controller is a spawned player, so
        // other units get HUD entries only if UIManager is assigned from outside.
        if (!UIManager && PlayerSpawner.IsSpawnedPlayer(controller))
        {
            UIManager = FindObjectOfType<EffectFeedbackUIManager>();
        }
        if (status.MyStatuData.displayHUDFeedback && UIManager)
        {
            UIManager.RegisterStatuEffect(status.MyStatuData, status);
        }

        CheckAddStatusFeedback(status);
    }

    void OnStatusStackChanged(GenericStatusBehavior status) {
        // A status with no entry (not yet added, or one whose settings use neither icon nor VFX)
        // goes through the add path again, which also repeats the HUD registration.
        if (CurrentFeedbackInfos.TryGetValue(status,out var infos))
        {
            if (infos.loopFx != null)
            {
                // The stack count is written only when the VFX graph exposes that int parameter.
                if (infos.loopFx.HasInt(infos.feedbackSettings.VFXSettings.stacksVFXParam))
                {
                    infos.loopFx.SetInt(infos.feedbackSettings.VFXSettings.stacksVFXParam, status.NbStacks);
                }

                // With displayFxIfNoStacks off, the loop VFX is hidden at 0 stacks and shown again
                // at 1 or more; with it on, the VFX is always active.
                if (!infos.feedbackSettings.VFXSettings.displayFxIfNoStacks && status.NbStacks == 0)
                {
                    infos.loopFx.gameObject.SetActive(false);
                } else
                {
                    infos.loopFx.gameObject.SetActive(true);
                }
            }
        } else
        {
            OnStatusAdded(status);
        }
    }

    void OnStatusRemoved(GenericStatusBehavior status) {
        CheckRemoveFeedback(status);
    }

    private void CheckAddStatusFeedback(GenericStatusBehavior status) {
        // Statuses without useStatuFeedback get no icon or VFX, only the HUD registration done in
        // OnStatusAdded.
        if (!status.MyStatuData.useStatuFeedback) return;

        var statuSetting = SingletonSerializedScriptableObject<StatusFeedbackDataList>.Instance.GetFeedbackSettings(status.MyStatuData.statuFeedback);

        AddFeedback(statuSetting, status);
    }

    private void AddFeedback(StatusFeedbackDataList.StatuFeedbackSettings feedbackSettings, GenericStatusBehavior status)
    {
        // Nothing is tracked when the settings are missing or use neither icon nor VFX, so such
        // statuses never appear in CurrentFeedbackInfos.
        if (feedbackSettings == null || (!feedbackSettings.useIcon && !feedbackSettings.useVFX)) return;
        if (CurrentFeedbackInfos.ContainsKey(status)) return;

        StatuFeedbackIconBehaviour iconBehaviour = null;
        if (feedbackSettings.useIcon)
        {
            // The icon offset falls back to (0, 3) when the manager has no statuMngdata.
            iconBehaviour = feedbackSettings.iconSettings.InstantiateIcon(status, statusManager.statuMngdata == null ? new UnityEngine.Vector2(0, 3) : statusManager.statuMngdata.positionOffset, controller.transform);
        }

        if (feedbackSettings.useVFX)
        {
            feedbackSettings.VFXSettings.StartVFX(this);
        }

        // The first updatable effect is kept as loopFx only when stacks are pushed into it;
        // otherwise loopFx stays null and OnStatusStackChanged leaves the VFX alone.
        UnityEngine.VFX.VisualEffect updatableEffect = feedbackSettings.useVFX && feedbackSettings.VFXSettings.updateStacksInUpdatable ? feedbackSettings.VFXSettings.GetFirstEffectOfUpdatable(this) : null;
        if (updatableEffect != null)
        {
            if (!feedbackSettings.VFXSettings.displayFxIfNoStacks)
            {
                // It is hidden only at 0 stacks with displayFxIfNoStacks off; a positive stack
                // count leaves it as it is.
                if (status.NbStacks == 0)
                {
                    updatableEffect.gameObject.SetActive(false);
                }
            }
        }

        CurrentFeedbackInfos.Add(status, new StatusFeedbackInfo() { iconBehaviour = iconBehaviour, feedbackSettings = feedbackSettings, loopFx = updatableEffect });
        currentStatusFeedback.Add(status);
    }

    private void CheckRemoveFeedback(GenericStatusBehavior status)
    {
        // Mirrors CheckAddStatusFeedback: without useStatuFeedback no entry was ever created.
        if (!status.MyStatuData.useStatuFeedback) return;

        RemoveFeedback(status);
    }

    private void RemoveFeedback(GenericStatusBehavior status)
    {
        // Removing an untracked status does nothing.
        if (!CurrentFeedbackInfos.ContainsKey(status)) return;

        if (CurrentFeedbackInfos[status].iconBehaviour)
        {
            CurrentFeedbackInfos[status].iconBehaviour.ReleaseIcon();
        }

        if (CurrentFeedbackInfos[status].feedbackSettings.useVFX)
        {
            CurrentFeedbackInfos[status].feedbackSettings.VFXSettings.StopVFX(this);
        }

        CurrentFeedbackInfos.Remove(status);
        currentStatusFeedback.Remove(status);
    }

    /// <summary>
    /// Starts or stops the VFX of every tracked status that uses VFX; icons are not affected.
    /// </summary>
    public void DisplayVFXFeedbacks(bool display)
    {
        foreach (GenericStatusBehavior status in currentStatusFeedback)
        {
            StatusFeedbackInfo info = CurrentFeedbackInfos[status];
            if (info.feedbackSettings.useVFX)
            {
                if (display)
                {
                    info.feedbackSettings.VFXSettings.StartVFX(this);
                } else
                {
                    info.feedbackSettings.VFXSettings.StopVFX(this);
                }
                
            }
        }
    }

    protected override void LinkAllDependencies() {
        // When no StatusBehavior is assigned, it is searched for under the controller's root; a
        // null controller leaves it null.
        if (!statusManager )
        {
            statusManager = controller?.transform.root.GetComponentInChildren<StatusBehavior>();
        }
    }

    /// <summary>
    /// Per-status record: the icon (null when icons are off), the settings used, and the loop VFX
    /// (null unless stacks update the updatable VFX).
    /// </summary>
    public class StatusFeedbackInfo
    {
        public StatuFeedbackIconBehaviour iconBehaviour;
        public StatusFeedbackDataList.StatuFeedbackSettings feedbackSettings;
        public UnityEngine.VFX.VisualEffect loopFx;
    }
}
