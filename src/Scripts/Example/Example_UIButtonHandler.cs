/*
 * Scene component whose public methods, meant for UI buttons, drive sample UI features. These
 * cover dialogs, pop-ups, fades, confirm windows, UI modules, loading screens, messages and a
 * progress bar. State lives in its fields: toggle flags for module display, a handle to one loaded
 * UI module, and the current life ratio.
 */
using System.Collections;
using System.Collections.Generic;
using Magic;
using Magic.UI;
using Magic.UI.I2LocalizationCustom;
using UnityEngine;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine.UI;
using Object = System.Object;

public class Example_UIButtonHandler : MonoBehaviour {
    public DialogData dialog;
    public float popUpTimeBeforeHide = 2f;
    public bool needConfirmation;
    public string additionalMenuName = "TestMenu";
    public int additionalMenuFadeIndex = -1;

    [PopUpDialogCategory] public string popUpCategory;

    [PopUpDialog] public string popUpName;

    public int popUpPreset;
    
    public InputField transitionIndexField;
    public InputField transitionDurationField;

    public GameObject confirmWindowPrefab;
    public ConfirmWindow.ConfirmWindowType confirmWindowType;

    public bool loadingScreenAutoFade = true;
    public bool doOverrideLoadingScreen = false;
    public LoadingScreen.ChangeLoadingScreenParam overrideLoadingScreen = new LoadingScreen.ChangeLoadingScreenParam();

    public string UIModuleName = "PlayerInfo";
    public bool moduleDisplayInstant;
    
    [Space]
    public MagicAsset uiModuleReference;

    public float increaseAmout = 0.1f;

    public ProgressBarUI progressBar;
    private float lastLifeRatio = 1f;

    #region Dialog

 
    public void OpenAdditionalMenu() {
        AdditionalMenuManager.singleton.EnableAdditionalMenu(additionalMenuName, true, true, additionalMenuFadeIndex);
    }

    /// <summary>
    /// Any active dialog is ended first so the new one replaces it. dialog and its lines asset must
    /// be set.
    /// </summary>
    public void OpenDialog() {
        if (DialogManagerUI.singleton.IsDialogActive()) {
            DialogManagerUI.singleton.EndOfDialog();
        }

        DialogManagerUI.singleton.LaunchDialog(dialog.dialogLinesData.dialogLines, needConfirmation);
    }

    public void OpenPopUpDialog() {
        PopUpDialogManager.singleton.OpenPopUpDialog(popUpCategory, popUpName, popUpPreset, popUpTimeBeforeHide);
    }
    public void OpenRandomPopUpDialog() {
        // A random pop-up is drawn from the list entry named popUpName, instead of one chosen by
        // category and name.
        PopUpDialogManager.singleton.OpenPopUpDialog(PopUpDialogList.Instance.GetRandomDialog(popUpName), popUpPreset, popUpTimeBeforeHide);
    }

    public void PreloadPopUpDialog() {
        // Loads every dialog under popUpName ahead of use, in a coroutine running on this
        // component.
        StartCoroutine(PopUpDialogList.Instance.EffectiveLoadDialogDatas(PopUpDialogList.Instance.GetDialogs(popUpName).ToArray()));
    }
    #endregion
    
    #region Transition

    public void DoFadeIn() {
        // int.Parse throws a FormatException when the field text is not an integer, and
        // float.Parse below does the same.
        int index = int.Parse(transitionIndexField.text);
        FadeTransitionManager.singleton.DoFadeIn(index);
    }

    public void DoFadeOut() {
        int index = int.Parse(transitionIndexField.text);
        FadeTransitionManager.singleton.DoFadeOut(index);
    }
    
    public void DoFadeOutTheIn() {
        int index = int.Parse(transitionIndexField.text);
        float duration = float.Parse(transitionDurationField.text);
        FadeTransitionManager.singleton.DoFadeOutThenIn(duration, index);
    }
    
    #endregion
    
    
    #region Confirm Window
    
    public void OpenConfirmWindow() {
        // Confirming the window runs the fade-out-then-in using the current field values.
        ConfirmWindow.InstantiateConfirmWindow(confirmWindowPrefab, null, confirmWindowType, () => {
            DoFadeOutTheIn();
        });
    }

    #endregion

    /// <summary>
    /// Records only what this component last requested, not the module's real state.
    /// </summary>
    private bool pauseDisplay;
    public void DisplayHidePause() {
        if (pauseDisplay) {
            UIModuleManager.singleton.HideModule("PauseMenu", moduleDisplayInstant);
        }
        else {
            UIModuleManager.singleton.DisplayModule("PauseMenu", moduleDisplayInstant);
        }

        pauseDisplay = !pauseDisplay;
    }
    
    private bool keyBindingDisplay;
    public void DisplayHideKeyBinding() {
        if (keyBindingDisplay) {
            UIModuleManager.singleton.HideModule("KeyBinding", moduleDisplayInstant);
        } else {
            UIModuleManager.singleton.DisplayModule("KeyBinding", moduleDisplayInstant);
        }

        keyBindingDisplay = !keyBindingDisplay;
    }

    /// <summary>
    /// Shares the pauseDisplay flag with DisplayHidePause, so pressing the two buttons in turn
    /// alternates between hide and display across both.
    /// </summary>
    public void DisplayUIModuleTest() {
        if (pauseDisplay) {
            UIModuleManager.singleton.HideModule(UIModuleName, moduleDisplayInstant);
        }
        else {
            UIModuleManager.singleton.DisplayModule(UIModuleName, moduleDisplayInstant);
        }

        pauseDisplay = !pauseDisplay;
    }

    /// <summary>
    /// Does nothing without a LoadingScreen. The screen appears after a 1 second RunAfter delay,
    /// while the fade-out, when auto-fade is on, starts at once.
    /// </summary>
    public void BeginLoading() {

        if(!LoadingScreen.singleton) return;

        LoadingScreen.singleton.doTransitionFade = loadingScreenAutoFade;
        if (doOverrideLoadingScreen) {
            LoadingScreen.singleton.OverrideNextLoading();
        }

        MagicUtility.RunAfter(() => {
            LoadingScreen.singleton.Show(0);
        }, 1f);
        
        if (loadingScreenAutoFade) {
            FadeTransitionManager.singleton.DoFadeOut();
        }
    }

    public void EndLoading() {
        EventManager.SendMessage(5, false);
    }

    public void TestMessageBox() {
        // The ID returned by StartShowingMessage lets the coroutine on the UIMessagesManager
        // singleton hide this message after 3 seconds.
        var uniqueID = UIMessagesManager.StartShowingMessage("An error occured");

        UIMessagesManager.singleton.StartCoroutine(UIMessagesManager.WaitAndHide(3f, uniqueID));
    }

    public void LoadAndDisplayUIModule() {
        // uiModule is set only when the load finishes, so the guard blocks only after an earlier
        // load has completed.
        if(uiModule)return;

        StartCoroutine(TestLoadAsync());
        
    }

    UIModule uiModule;
    IEnumerator TestLoadAsync() {

        // The handle is yielded from the coroutine, and InstantiatedModule is read after the yield
        // returns.
        var test = new UIModuleManager.InstantiateUIModuleHandle(uiModuleReference, UIModuleManager.singleton.transform);

        yield return test;

        uiModule = test.InstantiatedModule;

        uiModule.DisplayUI(false);
    }

    public void HideUIModule() {
        if(!uiModule)return;

        uiModule.HideUI(false);

        // Cleared so a later LoadAndDisplayUIModule call starts a new load.
        uiModule = null;
    }

    public void IncreaseLifeBar() {
        // Example: with increaseAmout 0.1, a ratio of 0.95 becomes 1.05 and is clamped to 1, and
        // the starting ratio of 1 stays at 1.
        lastLifeRatio = Mathf.Clamp(lastLifeRatio + increaseAmout, 0f, 1f);
        progressBar.ApplyNewProgressRatio(lastLifeRatio);
    }
    
    public void DecreaseLifeBar() {
        // Example: with increaseAmout 0.1, a ratio of 0.05 becomes -0.05 and is clamped to 0.
        lastLifeRatio = Mathf.Clamp(lastLifeRatio - increaseAmout, 0f, 1f);
        progressBar.ApplyNewProgressRatio(lastLifeRatio);
    }
}
