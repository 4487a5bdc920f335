using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.RoomEditor;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// These custom variables allow any behaviour script to access certain runtime data and be changed by modifiers.
/// <para> To add new variables to edit, add a new value of T to the GlobalDataModifier.EditableClasses variable. </para>
/// <example> <code>
/// public Handle<float> coolDown { get; private set; }
/// void Start() 
/// {
///     coolDown = new Handle<float>(5.0f, "coolDown", typeof(BasicGun));
/// }
/// </code></example>
/// </summary>
[Serializable]
public class Handle<T> : IConditionnalPool where T : struct {
    /// <summary> Returns true if the handle's default value has been set. </summary>
    public bool init { get; set; } = false;

    /// <summary> The default value set for the handle. </summary>
    public T defaultValue;

    /// <summary> Stores the last computed value. </summary>
    private T cachedValue;

    /// <summary> Gets the name of the variable  </summary>
    [SerializeField, ReadOnly]
    private string handleVariableName;
    [SerializeField, ReadOnly]
    private string handleClassName;

    /// <summary> Returns the value type of the handle. </summary>
    public Type HandleType => typeof(T);

    public string HandleName {
        get {
            // Built once as "{class}/{variable}" and cached. For example, new Handle<float>(5f,
            // "coolDown", typeof(BasicGun)) gives "BasicGun/coolDown".
            if (this.HandleNameNoAlloc != null && this.HandleNameNoAlloc != "") return this.HandleNameNoAlloc;
            return this.HandleNameNoAlloc = string.Format("{0}/{1}", handleClassName, handleVariableName);
        }
    }

    public string HandleNameNoAlloc { get; private set; }

    /// <summary> Gets the tags for the handle. </summary>
    public List<string> variableTags = new List<string>();

    /// <summary> Communicates if the cached value must be recomputed. </summary>
    private bool needRefresh = true;

    public bool CanBePooled => false;

    /// <summary>
    /// Registers with the editor variable list using names only, so defaultValue can still be
    /// assigned afterwards by the chained constructor.
    /// </summary>
    public Handle (string variableName, Type localClass) {
        this.handleVariableName = variableName;
        this.handleClassName = localClass.Name;
        cachedValue = defaultValue;
        variableTags = new List<string>();

        init = false;
        RegisterToVariableList();
    }

    public Handle (T value, string variableName, Type localClass) : this(variableName, localClass) {
        defaultValue = value;
        // The cache is reset again because the chained constructor copied the old default.
        cachedValue = defaultValue;
        variableTags = new List<string>();

        init = false;
    }

    /// <summary>
    /// The copy does not register with the variable list and starts uninitialized.
    /// </summary>
    public Handle (Handle<T> handle) {
        this.handleVariableName = handle.handleVariableName;
        this.handleClassName = handle.handleClassName;
        defaultValue = handle.defaultValue;
        variableTags = new List<string>(handle.variableTags.Count);
        // The tags are copied into a new list, so edits to either handle's tags do not affect the
        // other.
        variableTags = handle.variableTags.ToList();
        cachedValue = defaultValue;
        init = false;
    }

    ~Handle () {
        if (SingletonMagic<GlobalDataModifierManager>.singletonNoGet) SingletonMagic<GlobalDataModifierManager>.singletonNoGet.UnRegisterHandle(this);

        init = false;
    }

    public void RegisterToVariableList () {
        // Editor only. Fills GlobalDataModifier.VariableList with the handle's name and type.
        if (Application.isEditor) GlobalDataModifier.VariableList.Add(
            new GlobalDataModifier.VariableInfo {
                name = this.HandleName, variableType = this.HandleType, className = handleClassName, variableName = handleVariableName
            }
        );
    }

    /// <summary> Dynamically changes the name of the variable and the class of the handle. </summary>
    public void SetUpName (string variableName = "", string className = "") {
        if (!string.IsNullOrEmpty(variableName)) this.handleVariableName = variableName;
        if (!string.IsNullOrEmpty(className)) this.handleClassName = className;
        // Clears the cached name so the next HandleName read rebuilds it from the new parts.
        this.HandleNameNoAlloc = null;
    }

    #region Values

    /// <summary> Gets the value of the variable with all applicable modifiers applied. </summary>
    public T GetValue (MagicCustomController controller) {
        // Without a manager, the default is returned and nothing is cached or subscribed.
        if (SingletonMagic<GlobalDataModifierManager>.singletonNoGet == null) return defaultValue;

        if (!init && !SingletonMagic<GlobalDataModifierManager>.singletonNoGet.CheckHandleInit(this)) {
            // On the first call for this handle, subscribes under the bare name and each name/tag
            // key. These are the keys the manager dispatches on.
            SingletonMagic<GlobalDataModifierManager>.singletonNoGet.RegisterOnModifiersListChange(this.HandleName, this.ModifiersChange, true);
            foreach (var tag in variableTags) SingletonMagic<GlobalDataModifierManager>.singletonNoGet.RegisterOnModifiersListChange(this.HandleName + "/" + tag, ModifiersChange, true);

            cachedValue = defaultValue;
            needRefresh = true;
            init = true;
            SingletonMagic<GlobalDataModifierManager>.singletonNoGet.CheckHandleInit(this);
        }

        // The value is recomputed only after a modifier change. While the cache is valid, the
        // controller argument is ignored, and the result reflects the controller from the last
        // refresh.
        if (needRefresh) {
            cachedValue = SingletonMagic<GlobalDataModifierManager>.singletonNoGet.CheckHandleValue(this, controller);
            needRefresh = false;
        }

        return cachedValue;
    }

    public T GetValueWithoutSpecificModifiers (MagicCustomController controller, List<GlobalDataModifier> modifiers) {
        // Always recomputes and bypasses the cache. Requires a manager to exist.
        return SingletonMagic<GlobalDataModifierManager>.singletonNoGet.CheckHandleValue(this, controller, modifiers);
    }

    /// <summary> Returns whether the variable has a specific tag (string) attach to it. </summary>
    public bool ContainsVariableTag (string variable) {
        for (int i = 0; i < variableTags.Count; i++) {
            if (variableTags[i] == variable) return true;
        }
        return false;
    }

    public void ModifiersChange () {
        needRefresh = true;
        try {
            // Subscribers receive the previous cached value, since the recompute is deferred to
            // the next GetValue. Their exceptions are swallowed so dispatch to other listeners
            // continues.
            OnValueChanged?.Invoke(cachedValue);
        }
        catch (Exception e) {
            //We catch an error if any game playing weirdly
        }
    }

    public System.Action<T> OnValueChanged;
    #endregion
}

/// <summary>
/// Closed, non-generic subclasses for float, int and bool.
/// </summary>
[Serializable]
public class HandleFloat : Handle<float> {
    public HandleFloat (string variableName, Type localClass) : base(variableName, localClass) { }
    public HandleFloat (float value, string variableName, Type localClass) : base(value, variableName, localClass) { }
    public HandleFloat (HandleFloat handle) : base(handle) { }
}

[Serializable]
public class HandleInt : Handle<int> {
    public HandleInt (string variableName, Type localClass) : base(variableName, localClass) { }
    public HandleInt (int value, string variableName, Type localClass) : base(value, variableName, localClass) { }
    public HandleInt (HandleInt handle) : base(handle) { }
}

[Serializable]
public class HandleBool : Handle<bool> {
    public HandleBool (string variableName, Type localClass) : base(variableName, localClass) { }
    public HandleBool (bool value, string variableName, Type localClass) : base(value, variableName, localClass) { }
    public HandleBool (HandleBool handle) : base(handle) { }
}

public class HandlePreviousNameAttribute : Attribute {
    public string previousName;

    public HandlePreviousNameAttribute (string dataPreviousName) {
        this.previousName = dataPreviousName;
    }
}
