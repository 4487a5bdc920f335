/*
 * A concrete InputNeeded that turns its gameplay input id into a Rewired action id and builds its
 * prompt UI asynchronously. A coroutine on the UI manager singleton creates the module at
 * inputGraphPosition, keeps it hidden, and finds optional alert and verb children. Alert and verb
 * settings made before loading finishes are kept and applied afterwards. OnDisable returns the
 * module to the pool and drops every reference, and OnEnable starts a new load. The trigger
 * callbacks act only when there is no CollidingEnumerator and only for objects tagged Player.
 */
using System.Collections;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.UI;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InputListener : InputNeeded
{
    /// <summary>
    /// A gameplay input id; Awake converts it to the Rewired action id returned by ActionNeeded.
    /// </summary>
    [GameplayInputName] public int inputNeeded;
    private UIModule inputListenerUI;
    private int inputNeededRewired;
    private bool inIconLoading;
    /// <summary>
    /// Remembered so that an alert requested before the UI loads is applied once it does.
    /// </summary>
    private bool turnOnDialogAlert;
    GameObject alertUI;
    Image alertImg;
    TextMeshProUGUI interactionVerb;

    public override int ActionNeeded { get => inputNeededRewired; set => inputNeededRewired = value; }
    protected override GameObject ButtonDisplay { get; set; }

    /// <summary>
    /// Before the UI exists, only the flag is stored. The colour changes only when modifyColor is
    /// true.
    /// </summary>
    public void SetTurnOnDialogAlert( bool turnOn, bool modifyColor = false, Color newColor = default)
    {
        this.turnOnDialogAlert = turnOn;
        if (alertUI != null)
        {
            alertUI.gameObject.SetActive(turnOn);
            if (modifyColor)
                alertImg.color = newColor;
        }
    }

    public void EnableAndSetInteractionVerb(bool enable, string text)
    {
        if (interactionVerb != null)
        {
            interactionVerb.gameObject.SetActive(enable);
            interactionVerb.text = text;
        }
    }

    /// <summary>
    /// Order matters: base Awake reads ActionNeeded to look up the Rewired action, so the id must
    /// be converted first.
    /// </summary>
    public override void Awake()
    {
        UpdateInputActionID();
        base.Awake();
    }

    private void UpdateInputActionID()
    {
        inputNeededRewired = InputHandlerHelper.InputTypeToRewiredActionID(inputNeeded);
    }

    protected override void InitButtonDisplay()
    {
        // Runs the coroutine on the UI manager singleton instead of this component, so it is not
        // tied to this object's lifetime.
        if (showIcon && inputListenerUI == null)
            SingletonNoEdit<UIModuleManager>.singleton.StartCoroutine(OnLoadedInputListenerUI());
    }

    /// <summary>
    /// Left empty; the loaded UI's ChangeImgDependingOnDevice receives the action instead.
    /// </summary>
    protected override void InitIcon(Player player, int input, bool isAxis)
    {
    }

    protected override void ShowIcon()
    {
        if (inputListenerUI)
            inputListenerUI.DisplayUI(false);
    }

    protected override void HideIcon()
    {
        if (inputListenerUI)
            inputListenerUI.HideUI(false);
    }

    IEnumerator OnLoadedInputListenerUI()
    {
        // inIconLoading prevents a second load from starting while one is running. Without the
        // asset list or inputGraphPosition, the coroutine ends without loading.
        if (!inIconLoading && SingletonSerializedScriptableObject<GenericUIObjectsList>.Instance && SingletonSerializedScriptableObject<GenericUIObjectsList>.Instance.InputListenerUI != null && inputGraphPosition)
        {
            inIconLoading = true;

            UIModuleManager.InstantiateUIModuleHandle handle = new UIModuleManager.InstantiateUIModuleHandle(SingletonSerializedScriptableObject<GenericUIObjectsList>.Instance.InputListenerUI, inputGraphPosition.transform, false);
            yield return handle;

            try
            {
                if (handle.InstantiatedModule != null && handle.InstantiatedModule != null)
                {
                    ButtonDisplay = handle.InstantiatedModule.gameObject;

                    inputListenerUI = handle.InstantiatedModule;

                    ChangeImgDependingOnDevice change = inputListenerUI.GetComponentInChildren<ChangeImgDependingOnDevice>();
                    if (change) change.ActionNeeded = ActionNeeded;

                    UIFollowWorldPosition uiFollow = inputListenerUI.GetComponentInChildren<UIFollowWorldPosition>();
                    // With a follower, the UI tracks the anchor from where it was created; without
                    // one, it is reparented to the anchor with no offset.
                    if (uiFollow) uiFollow.objectToFollow = inputGraphPosition.transform;
                    else
                    {
                        inputListenerUI.transform.SetParent(inputGraphPosition.transform);
                        inputListenerUI.transform.localPosition = Vector3.zero;
                    }

                    // Starts hidden; the base class shows it when a player is in the zone.
                    inputListenerUI.HideUI(true);

                    SearchAlertUI(inputListenerUI.transform);
                    SearchInteractionVerbUI(inputListenerUI.transform);
                    SetTurnOnDialogAlert(turnOnDialogAlert);
                }
                else
                {
                    // On failure, any module kept from before is destroyed, along with its alert
                    // references.
                    if (inputListenerUI)
                    {
                        Destroy(inputListenerUI.gameObject);
                        alertUI = null;
                        alertImg = null;
                    }
                }
            }
            catch (System.Exception e)
            {
                e.DebugLogException();
            }
            // Reached even after a logged exception, so a later call can try loading again.
            inIconLoading = false;
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();
        if (inputListenerUI)
        {
            // Goes back to the pool rather than being destroyed. The cleared references make
            // OnEnable load again.
            Magic.Packages.MagicLoading.Runtime.Loading.PoolManager.Release(inputListenerUI.GetComponent<PooledObject>());
        }

        ButtonDisplay = null;
        inputListenerUI = null;
        alertUI = null;
        alertImg = null;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        if(ButtonDisplay == null)
            InitButtonDisplay();
    }

    /// <summary>
    /// Like the base handler, this skips its work when a CollidingEnumerator exists, but it also
    /// requires the Player tag.
    /// </summary>
    void OnTriggerExit2D(Collider2D col)
    {
        if (collidingEnumerator == null)
        {
            if (col.gameObject.tag.Equals("Player"))
                ExitTrigger(col.gameObject);
        }
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (collidingEnumerator == null)
        {
            if (col.gameObject.tag.Equals("Player"))
                EnterTrigger(col.gameObject, col);
        }
    }

    /// <summary>
    /// Checks for a direct child named AlertUI, then searches depth-first until one is found; once
    /// found, no more children are visited.
    /// </summary>
    void SearchAlertUI(Transform transform)
    {
        alertUI = transform.Find("AlertUI")?.gameObject;
        if (alertUI != null)
        {
            alertImg = alertUI.GetComponentInChildren<Image>();
        }
        for (int i = 0; i < transform.childCount; ++i)
        {
            if (alertUI == null)
                SearchAlertUI(transform.GetChild(i));
        }
    }

    /// <summary>
    /// Searches the same way for the verb label, then hides it and clears its text.
    /// </summary>
    void SearchInteractionVerbUI(Transform transform)
    {
        interactionVerb = transform.Find("InteractionVerb")?.gameObject.GetComponent<TextMeshProUGUI>();
        for (int i = 0; i < transform.childCount; ++i)
        {
            if (interactionVerb == null)
                SearchInteractionVerbUI(transform.GetChild(i));
        }
        if (interactionVerb)
        {
            EnableAndSetInteractionVerb(false, null);
        }
    }
}
