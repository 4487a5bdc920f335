/*
 * Wraps a Unity Animator and a set of debug, placeholder and final renderer objects for one
 * controller. OnAwake fills missing Renderer references and swaps the Animator's controller for a
 * fresh AnimatorOverrideController, and Start caches the parameter list that every parameter
 * setter and getter checks through a per-hash cache before touching the Animator. Flags choose the
 * renderer tier through InitRenderer, and RefreshRenderer shows only that tier unless
 * DisableRenderersAndLock has locked renderers. Triggers set through SetTriggerAndReset are reset
 * in PerformActionAtEnd, using the hash handed to DelayableManager.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Magic;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

public class ControllerAnimation : MagicBehavior, IOnAwake, IDelayable, IFlagable, IOnEnable
{
    /// <summary>
    /// Serializable description of one Animator parameter change, applied to a ControllerAnimation
    /// through its guarded setters.
    /// </summary>
    [Serializable]
    public class ControllerAnimationParameterChange
    {
        public enum ParamType
        {
            Float,
            Int,
            Bool,
            Trigger
        }

        public ParamType parameterType;
        public string paramName;
        public bool playRandomAnimation;
        public float[] floatParamRandom;
        public int[] intParamRandom;
        public bool[] boolParamRandom;
        public float floatParam;
        public int intParam;
        public bool boolParam;

        public void ChangeParameter(ControllerAnimation controllerAnim)
        {
            if (controllerAnim)
            {
                // The name is hashed on every call, and the setters skip it if the Animator has no
                // parameter with that hash.
                int param = Animator.StringToHash(paramName);
                switch (parameterType)
                {
                    case ParamType.Float:
                        if (!playRandomAnimation) 
                            controllerAnim.SetFloat(param, floatParam);
                        else
                        {
                            // The int overload of Random.Range excludes the max, so for an array
                            // of 3 values the index is 0, 1 or 2 with equal chance.
                            int chosen = UnityEngine.Random.Range(0, floatParamRandom.Length);
                            controllerAnim.SetFloat(param, floatParamRandom[chosen]);
                        }

                        break;
                    case ParamType.Int:
                        if (!playRandomAnimation) 
                            controllerAnim.SetInt(param, intParam);
                        else
                        {
                            int chosen = UnityEngine.Random.Range(0, intParamRandom.Length);
                            controllerAnim.SetInt(param, intParamRandom[chosen]);
                        }

                        break;
                    case ParamType.Bool:
                        if (!playRandomAnimation) 
                            controllerAnim.SetBool(param, boolParam);
                        else
                        {
                            int chosen = UnityEngine.Random.Range(0, boolParamRandom.Length);
                            controllerAnim.SetBool(param, boolParamRandom[chosen]);
                        }

                        break;
                    // Triggers ignore the value fields and are reset 0.1 seconds later through
                    // SetTriggerAndReset.
                    case ParamType.Trigger: controllerAnim.SetTriggerAndReset(param, 0.1f); break;
                }   
            }
        }
    }
    
    /// <summary>
    /// Bit values are 1, 2 and 4, All has every bit set and None is 0. The lookups below switch on
    /// exact values, so All, None or a combination such as 3 fall back to the debug renderer.
    /// </summary>
    [Flags]
    public enum RendererType
    {
        Debug = (1 << 0),
        PlaceHolder = (1 << 1),
        Final = (1 << 2), 
        All = ~0,
        None = 0
    }

    /// <summary>
    /// Starts at Debug until flags or InitRenderer choose another tier.
    /// </summary>
    private RendererType currentRendType = RendererType.Debug;

    /// <summary>
    /// Not assigned anywhere in this class, so IsName reads whatever a subclass or caller last
    /// stored.
    /// </summary>
    public AnimatorStateInfo CurrentStateInfo { get; set; }

    public List<AnimatorClipInfo> CurrentClipInfo { get; set; } = new List<AnimatorClipInfo>();
    private List<AnimatorClipInfo> currentClip = new List<AnimatorClipInfo>();
    private List<AnimatorStateInfo> nextState = new List<AnimatorStateInfo>();

    /// <summary>
    /// Maps a parameter hash to whether the Animator has that parameter; the first answer for a
    /// hash is kept for the component's lifetime.
    /// </summary>
    private Dictionary<int, bool> availableAnimParam = new Dictionary<int, bool>();

    public Animator Animator;

    public GameObject debugRenderer;
    public GameObject placeholderRenderer;
    public GameObject finalRenderer;
    public Renderer debugRendererComp;
    public Renderer placeholderRendererComp;
    public Renderer finalRendererComp;

    public Renderer visibilityRenderer;
    public Renderer lightRenderer;

    public RendererType CurrentRendType => currentRendType;

    /// <summary>
    /// False after DisableRenderersAndLock; while false, RefreshRenderer and DisableAllRenderers
    /// keep every renderer object off.
    /// </summary>
    protected bool canEnableRenderers = true;

    /// <summary>
    /// Raised with false when renderers are locked and with true when they are unlocked.
    /// </summary>
    public System.Action<bool> OnVisibilityChanged = null;

    public virtual CustomAnimatorClassic GetCustomAnimatorClassic()
    {
        return null;
    }

    public virtual GameObject GetGraphicObject()
    {
        return gameObject;
    }

    public virtual void UpdateAnimatorData()
    {
    }

    public virtual bool ShouldUpdateAnimationEvenIfNotVisible()
    {
        return false;
    }
    
    public virtual ICustomAnimator GetCustomAnimator()
    {
        return null;
    }

    public virtual Spine.Bone GetBone(string boneName)
    {
        return null;
    }
    
    public virtual Vector2 GetBonePosition(string boneName)
    {
        return Vector2.zero;
    }
    
    public virtual Vector2 GetWorldBonePosition(Spine.Bone bone)
    {
        return Vector2.zero;
    }

    /// <summary>
    /// Re-enabling is handed to MagicUtility.RunNextFrame instead of running now, and it also
    /// clears the lock set by DisableRenderersAndLock.
    /// </summary>
    public void OnEnableBehavior()
    {
        MagicUtility.RunNextFrame(EnableRendererAndUnlock);
    }

    public virtual void OnAwake()
    {
        // Renderers
        if (debugRenderer && !debugRendererComp) debugRendererComp = debugRenderer.GetComponentInChildren<Renderer>();
        if (placeholderRenderer && !placeholderRendererComp) placeholderRendererComp = placeholderRenderer.GetComponentInChildren<Renderer>();
        if (finalRenderer && !finalRendererComp) finalRendererComp = finalRenderer.GetComponentInChildren<Renderer>();
        
        // Because the animator by default can edit its animation file, there's no way to make the animation file readonly
        // as such, any animation file used for visual should still be shared and not editable by another visual
        // this is a problem during cutscene or anything working per room since overriding the gameplay room animator controller
        // so before anything, we create a copy of the original animator controller into a totally new instance
        // we also make a copy of any overrides
        CreateTemporaryRuntimeAnimator();
    }

    /// <summary>
    /// If the Animator already holds an override controller, its overrides are collected and its
    /// base controller becomes the parent, so the copy sits directly on the base controller rather
    /// than on the shared override. The assignment to the Animator is the last step, so any
    /// swallowed exception leaves the original controller in place and awake continues.
    /// </summary>
    private void CreateTemporaryRuntimeAnimator()
    {
        try
        {
            if (Animator)
            {
                // Get the original runtime animator controller from the Animator Component
                var tmp = Animator.runtimeAnimatorController;
                if (tmp == null)
                {
                    return;
                }
            
                // Create a list of all overrides in the original runtime
                List<KeyValuePair<AnimationClip, AnimationClip>> overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
                if (tmp is AnimatorOverrideController overrideController)
                {
                    overrideController.GetOverrides(overrides);
                    tmp = overrideController.runtimeAnimatorController;
                }

                // Create a new, and empty, Animator Override Controller using the original runtime animator controller as the parent
                var newAnimatorOverrideController = new AnimatorOverrideController(tmp);
            
                // Apply the original overrides into the new Animator Controller Override, load from the copy
                if(overrides.Count > 0) newAnimatorOverrideController.ApplyOverrides(overrides);
            
                // Apply the copy to the Animator
                Animator.runtimeAnimatorController = newAnimatorOverrideController;   
            }
        } catch(Exception){

        }
    }
    
    public void Start()
    {
        if (Animator)
        {
            // Cached here so parameter checks need not query Animator.parameters again;
            // HasParameter fills it on demand if a check comes before Start.
            animatorParams = Animator.parameters;
        }

        // Applies whatever tier flags set before Start, Debug by default.
        InitRenderer(currentRendType);
    }
    
    protected override void LinkAllDependencies()
    {
        if (Animator == null)
        {
            // Searches the whole hierarchy under the transform root, not only this object's
            // children, and keeps the first Animator found.
            Animator = transform.root.GetComponentInChildren<Animator>();
        }
    }

    /// <summary>
    /// A renderer object is switched off unless renderers are unlocked, exceptCurrent is true and
    /// it is the current tier's object. Example: Final tier with a final object, unlocked,
    /// exceptCurrent true, so debug and placeholder go off and final is left as is; when locked,
    /// all three go off.
    /// </summary>
    protected virtual void DisableAllRenderers(bool exceptCurrent = false)
    {
        GameObject currentRenderer = GetCurrentRendererObject();
        
        if (debugRenderer)
        {
            if (!canEnableRenderers || !exceptCurrent || currentRenderer != debugRenderer) debugRenderer.SetActive(false);
        }

        if (placeholderRenderer)
        {
            if (!canEnableRenderers || !exceptCurrent || currentRenderer != placeholderRenderer) placeholderRenderer.SetActive(false);
        }

        if (finalRenderer)
        {
            if (!canEnableRenderers || !exceptCurrent || currentRenderer != finalRenderer) finalRenderer.SetActive(false);
        }
    }

    public void DisableRenderersAndLock()
    {
        DisableAllRenderers();
        canEnableRenderers = false;
        OnVisibilityChanged?.Invoke(false);
    }

    public void DisableRenderers()
    {
        DisableAllRenderers();
    }

    public void EnableRendererAndUnlock()
    {
        canEnableRenderers = true;
        RefreshRenderer();
        OnVisibilityChanged?.Invoke(true);
    }

    /// <summary>
    /// A missing placeholder or final object falls back to the debug object, so with PlaceHolder
    /// selected and no placeholder object the debug renderer is the one shown.
    /// </summary>
    public GameObject GetCurrentRendererObject()
    {
        switch (currentRendType)
        {
            case RendererType.Debug:
                return debugRenderer;
            case RendererType.PlaceHolder:
                return placeholderRenderer ? placeholderRenderer : debugRenderer;
            case RendererType.Final:
                return finalRenderer ? finalRenderer : debugRenderer;
        }

        return debugRenderer;
    }

    public Renderer GetCurrentRendererComp()
    {
        switch (currentRendType)
        {
            case RendererType.Debug:
                return debugRendererComp;
            case RendererType.PlaceHolder:
                return placeholderRendererComp ? placeholderRendererComp : debugRendererComp;
            case RendererType.Final:
                return finalRenderer ? finalRendererComp : debugRendererComp;
        }

        return debugRendererComp;
    }

    /// <summary>
    /// Returns null outside the Final tier; in Final the list always has three entries, any of
    /// which may be null.
    /// </summary>
    [CanBeNull]
    public List<Renderer> GetFinalRenderers()
    {
        if (currentRendType == RendererType.Final)
        {
            return new List<Renderer> {finalRendererComp, visibilityRenderer, lightRenderer};
        }

        return null;
    }

    /// <summary>
    /// Selecting a tier refreshes at once, so the visible object changes even after Start.
    /// </summary>
    public void InitRenderer(RendererType type)
    {
        currentRendType = type;
        RefreshRenderer();
    }
    
    protected virtual void CheckRenderersType()
    {
    }

    public virtual void RefreshRenderer()
    {
        // By default we disable ALL sprite if we're not at the highest priority sprite
        // because we allow for different sprites at once
        DisableAllRenderers(true);

        // Other tiers were switched off just above; the current object is turned on only while
        // unlocked, so a locked controller stays invisible.
        if (canEnableRenderers)
        {
            GameObject toEnable = GetCurrentRendererObject();
            if (toEnable) toEnable.SetActive(true);
        }
    }

    public void SetBoolIfPossible(int param, bool value)
    {
        if (Animator && AvailableParam(param))
        {
            Animator.SetBool(param, value);
        }
    }

    public void SetBool(int param, bool value)
    {
        if (Animator && AvailableParam(param))
        {
            Animator.SetBool(param, value);
        }
    }

    public bool GetBool(int param)
    {
        return Animator && AvailableParam(param) && Animator.GetBool(param);
    }

    public void SetFloat(int param, float value)
    {
        if (Animator && AvailableParam(param))
        {
            Animator.SetFloat(param, value);
        }
    }

    public float GetFloat(int param)
    {
        if (Animator && AvailableParam(param))
        {
            return Animator.GetFloat(param);
        }

        return 0f;
    }

    public void SetInt(int param, int value)
    {
        if (Animator && AvailableParam(param))
        {
            Animator.SetInteger(param, value);
        }
    }

    public int GetInt(int param)
    {
        if (Animator && AvailableParam(param))
        {
            return Animator.GetInteger(param);
        }

        return 0;
    }

    public void SetTriggerAndReset(int param, float timebeforeReset = 0.1f)
    {
        if (Animator && AvailableParam(param))
        {
            Animator.SetTrigger(param);
            WaitAndReset(param, timebeforeReset);   
        }
    }

    /// <summary>
    /// On a cache miss the answer comes from HasParameter and is stored, false included, so later
    /// calls for that hash skip the lookup.
    /// </summary>
    private bool AvailableParam(int param)
    {
        bool available = false;
        if (availableAnimParam.TryGetValue(param, out available))
        {
            return available;
        }
        else
        {
            available = HasParameter(param);
            availableAnimParam[param] = available;
            return available;
        }
    }
    
    private void WaitAndReset(int param, float timebeforeReset)
    {
        if (AvailableParam(param))
        {
            // Registers this object with DelayableManager for timebeforeReset, passing the hash as
            // param; PerformActionAtEnd casts it back to int and resets the trigger.
            DelayableManager.AddDelayable(this, timebeforeReset, param: param);   
        }
    }

    public void SetTrigger(int param)
    {
        if (Animator && AvailableParam(param))
        {
            Animator.SetTrigger(param);
        }
    }

    public void ResetTrigger(int param)
    {
        if (Animator && AvailableParam(param))
        {
            Animator.ResetTrigger(param);
        }
    }

    public bool HasParameter(int param)
    {
        // Fills the parameter cache on demand when a check runs before Start.
        if (Animator && animatorParams == null)
        {
            animatorParams = Animator.parameters;
        }

        if (animatorParams == null)
        {
            return false;
        }

        return MagicAnimation.HasParameter(Animator, animatorParams, param);
    }

    public DelayableManager.DelayableData ColorChange { get; set; }

    public string ColorChangeID { get; set; }

    private AnimatorControllerParameter[] animatorParams;

    public virtual void PlaySpriteAnimationAfterCurrent(string animName)
    {
        
    }

    public virtual void PlayAnim(string anim, int layer = 0)
    {
        // The literal "Missing Name" is treated as no animation, and playback starts the state at
        // normalized time 0.
        if (Animator && anim != "Missing Name")
        {
            Animator.Play(anim, layer, 0f);
        }
    }

    public void PlayAnim(int anim, int layer = 0)
    {
        if (Animator)
        {
            // No start time is passed here, unlike the string overload.
            Animator.Play(anim, layer);
        }
    }

    public void ForceRefreshAnimatorCurrentAnim(int layer = 0)
    {
        if (!Animator)
        {
            return;
        }

        Animator.GetCurrentAnimatorClipInfo(layer, currentClip);
        var currentAnim = Animator.GetCurrentAnimatorStateInfo(layer);
        // Only the first clip of the layer is replayed, by name through the custom animator with
        // the current state's loop flag; this needs a subclass whose GetCustomAnimatorClassic
        // returns non-null.
        if (currentClip.Count > 0)
        {
            GetCustomAnimatorClassic().PlayAnimation(GetCustomAnimatorClassic().GetClipName(currentClip[0]), currentAnim.loop, layer);
        }
    }

    public bool CurrentStateTag(string tag, int layer = 0)
    {
        if (Animator)
        {
            return Animator.GetCurrentAnimatorStateInfo(layer).IsTag(tag);
        }

        return false;
    }

    /// <summary>
    /// Reads the stored CurrentStateInfo instead of querying the Animator, unlike CurrentStateTag.
    /// </summary>
    public bool IsName(string testName)
    {
        return CurrentStateInfo.IsName(testName);
    }

    public void PerformActionAtEnd(object param, float totalTime)
    {
        // param is the trigger hash boxed by WaitAndReset.
        ResetTrigger((int)param);
    }

    public void PerformActionEveryFrame(object param, float remainingTime, float totalTime)
    {
        
    }
    
    public void SetThisFlags(List<Flag> flags)
    {
        // Flags are scanned in list order and the first one matching any render flag wins; within
        // one flag the debug flag is checked before placeholder and final. With no match the tier
        // stays unchanged.
        for (int f = 0; f < flags.Count; f++)
        {
            if (GameplayHandler.Instance.debugRenderFlag.UniqueID == flags[f].UniqueID)
            {
                InitRenderer(RendererType.Debug);
                return;
            }
            else if (GameplayHandler.Instance.placeHolderRenderFlag.UniqueID == flags[f].UniqueID)
            {
                InitRenderer(RendererType.PlaceHolder);
                return;
            }
            else if (GameplayHandler.Instance.finalRenderFlag.UniqueID == flags[f].UniqueID)
            {
                InitRenderer(RendererType.Final);
                return;
            }
        }
    }
    
    /// <summary>
    /// Renderer.material gives the current renderer its own material instance, so the change does
    /// not reach other objects sharing the material asset.
    /// </summary>
    public virtual void SetShaderParam(string shader, float param)
    {
        GetCurrentRendererComp().material.SetFloat(shader, param);
    }

    public virtual void SetShaderParam(string shader, Color param)
    {
        GetCurrentRendererComp().material.SetColor(shader, param);
    }

    public virtual void SetShaderParam(string shader, int param)
    {
        GetCurrentRendererComp().material.SetInt(shader, param);
    }
}
