/*
 * Shows a list of localized dialog lines in a fading box, typing each one with a TextTyper,
 * showing the speaker's name and an Addressables portrait, and scrolling text that runs past a set
 * number of lines. Init stores the lines, prepares the first one, and starts a fade-in and the
 * DisplayDialog loop on the shared CoroutineHandler. Each line waits for the typer to finish, then
 * for a confirm press or a timed delay, before ContinueToNextDialog advances the index and runs
 * the loop again, or fades out and fires the end callbacks after the last line. Typer events track
 * the printed line for auto-scrolling in Update and trigger word and character actions, while
 * pause and stop work through the shared flags and stored coroutine handles.
 */
using I2.Loc;
using Magic;
using Magic.Helpers;
using RedBlueGames.Tools.TextTyper;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace Magic.UI
{
    public class DialogTextUI : MonoBehaviour
    {
        /// <summary>
        /// When true, the fade-out ends by hiding myModule and deactivating this GameObject.
        /// </summary>
        public bool disableAfterFade;
        public float fadeDuration = 0.5f;

        public CanvasGroup dialogCanvasGroup;
        /// <summary>
        /// Drives all typing; its PrintCompleted and CharacterPrinted events are hooked in Awake
        /// and feed HandlePrintCompleted and HandleCharacterPrinted.
        /// </summary>
        public TextTyper testTextTyper;
        public TMP_Text textMeshProRef;
        public bool useTextWithInput;
        public Localize textLocalize;
        public LocalizeWithInputSprite localizeWithInputSprite;
        public ChangeInputAndKeywordInText changeInputInTextBehaviour;
        public Localize characterNameTextLocalize;
        public ScrollRect textScrollRect;
        public GameObject backgroundObject;
        public UIModule myModule;

        /// <summary>
        /// Per-character delay passed to TypeText for every line.
        /// </summary>
        public float typeDelaySpeed = 0.02f;
        /// <summary>
        /// Characters shown per typer step while the line is being sped up; InitCurrentDialogLine
        /// sets the step back to 1 for each new line.
        /// </summary>
        public int characterDisplaySkipCount = 2;
        /// <summary>
        /// Seconds a fully typed line stays up in timed mode when Init receives -1 as its duration.
        /// </summary>
        public float defaultDialogDuration = 2f;
        public float scrollSpeed = 5f;
        /// <summary>
        /// Lines scrolled per hidden line when a print completes; copied into
        /// realScrollLineIncrement for each line.
        /// </summary>
        [Range(0, 1)]
        public float scrollLineIncrement = 0.1f;
        /// <summary>
        /// Lines that fit before scrolling starts; shorter text is never scrolled.
        /// </summary>
        public int lineCountBeforeScroll = 3;

        public GameObject portraitRef;
        public Transform portraitScaleTransform;
        [Tooltip("Use sprite native size and pivot")]
        public bool usePortraitNativeSize = false;

        public float inputverticalScrollSpeed = 1f;
        public Animator nextDialogIndicatorRef;
        public string nextDialogIndicatorAnimState = "Display";
        public bool useNextDialogIndicator = true;

        public Action onDialogEnd;

        public string nextDialogValidSoundEvent = "_Evt_Dial_Butt_Skip";

        public List<GameAction> onSkipActions = new List<GameAction>();
        public Action<DialogLine, DialogLine> onNextLine;
        public Action<DialogLine> onLineCompleted;

        /// <summary>
        /// Set when the typer finishes the current line and cleared when the next line starts; it
        /// decides whether a press speeds typing up or advances.
        /// </summary>
        protected bool dialogDone = false;
        /// <summary>
        /// Target vertical scroll position (1 is the top, 0 the bottom) that UpdateScrollRect eases
        /// towards each frame.
        /// </summary>
        protected float desiredScrollPos = 1f;

        List<DialogLine> dialogLines = new List<DialogLine>();

        /// <summary>
        /// True means each line waits for a confirm press once typed; false means it advances after
        /// dialogDone plus dialogDuration.
        /// </summary>
        bool needValidationForNextDialog = true;
        int currentTextIndex = 0;
        UnityEngine.UI.Image portraitImage;
        RectTransform portraitRectTransform;
        float dialogDuration = 2f;

        float realScrollLineIncrement;

        Coroutine fadeInCoroutine;
        Coroutine fadeOutCoroutine;
        Coroutine displayDialogCoroutine;
        Coroutine continueToNextCoroutine;

        CanvasGroup nextDialogCanvasGroup;
        Transform soundTarget;
        String skipDialogAudioEvent = "";

        /// <summary>
        /// Approximate number of characters typed so far, increased by the typer's step size per
        /// CharacterPrinted event.
        /// </summary>
        int printedCharCount;
        /// <summary>
        /// Index of the TextMeshPro line the typer has reached; used to decide when to scroll.
        /// </summary>
        int currentPrintedLine;
        /// <summary>
        /// Set by HandleCharacterPrinted and consumed by UpdateScrollRect, which scrolls one line
        /// per set.
        /// </summary>
        bool needToScroll;

        /// <summary>
        /// Stays true after the dialog ends until the fade-out coroutine has finished and cleared
        /// its handle.
        /// </summary>
        public bool DialogInProgress { get { return dialogInProgress || fadeOutCoroutine != null; } }
        bool dialogInProgress = false;
        /// <summary>
        /// Canvas alpha saved by PauseDialog and restored by UnPauseDialog.
        /// </summary>
        float lastAlpha = 0f;
        bool inPause;
        /// <summary>
        /// Letters of the word being typed, or null between words; a null value marks the next
        /// letter as the start of a new word.
        /// </summary>
        string currentPrintedWord;
        Coroutine stopUpdatableDialogAction;

        /// <summary>
        /// Caches the portrait's Image and RectTransform and subscribes to the typer events;
        /// nextDialogIndicatorRef must be assigned, since its CanvasGroup is fetched without a null
        /// check.
        /// </summary>
        protected virtual void Awake()
        {
            if (portraitRef != null)
            {
                portraitImage = portraitRef.GetComponent<UnityEngine.UI.Image>();
                portraitRectTransform = portraitRef.GetComponent<RectTransform>();
            }

            if (testTextTyper)
            {
                testTextTyper.PrintCompleted.AddListener(HandlePrintCompleted);
                testTextTyper.CharacterPrinted.AddListener(HandleCharacterPrinted);
            }

            nextDialogCanvasGroup = nextDialogIndicatorRef.GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// The fades run on CoroutineHandler rather than on this component, so disabling this
        /// object does not stop them; re-enabling mid-dialog starts the box at zero alpha and
        /// leaves any running fade to set it again.
        /// </summary>
        void OnEnable()
        {
            if (dialogInProgress)
            {
                dialogCanvasGroup.alpha = 0;
            }
        }

        public virtual void Init(List<DialogLine> dialogLines, bool needConfirmation, float newDialogDuration = -1f, Transform target = null, bool unpause = false, GameObject cutscene = null, bool removeBackground = false, String newSkipDialogAudioEvent = "")
        {
            this.dialogLines = dialogLines;
            needValidationForNextDialog = needConfirmation;
            dialogDuration = (newDialogDuration == -1f) ? defaultDialogDuration : newDialogDuration;
            soundTarget = target;
            skipDialogAudioEvent = newSkipDialogAudioEvent;

            if (backgroundObject)
            {
                backgroundObject.SetActive(!removeBackground);
            }

            inPause = false;
            // Clears a pause left by PauseDialog so the new line types at once.
            testTextTyper.UnPause();

            if (testTextTyper.IsTyping)
            {
                testTextTyper.Cleanup();
            }

            if (portraitRef)
            {
                portraitRef.SetActive(false);
            }

            currentTextIndex = 0;

            // The first line must be sent to the typer before DisplayDialog starts, because that
            // loop reads dialogDone and the portrait for currentTextIndex.
            InitCurrentDialogLine();
            if (continueToNextCoroutine != null)
            {
                SingletonMagic<CoroutineHandler>.singleton.StopCoroutine(continueToNextCoroutine);
                continueToNextCoroutine = null;
            }
            if (fadeInCoroutine != null)
            {
                SingletonMagic<CoroutineHandler>.singleton.StopCoroutine(fadeInCoroutine);
            }
            fadeInCoroutine = SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(FadeInDialogBox());
            if (displayDialogCoroutine != null)
            {
                SingletonMagic<CoroutineHandler>.singleton.StopCoroutine(displayDialogCoroutine);
            }
            displayDialogCoroutine = SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(DisplayDialog());
            dialogInProgress = true;

            if (myModule && !myModule.IsDisplay)
            {
                myModule.DisplayUI(false);
            }

            // Tells listeners that the first line is starting; there is no previous line, hence
            // null. An empty list skips this call.
            if (dialogLines.Count > 0)
            {
                onNextLine?.Invoke(null, dialogLines[currentTextIndex]);
            }
        }

        /// <summary>
        /// Loads the line at currentTextIndex into the localizer, typer and name label and resets
        /// the per-line typing and scroll state. The term goes to localizeWithInputSprite when
        /// present, otherwise to textLocalize, or to changeInputInTextBehaviour when
        /// useTextWithInput is set; any exception there is ignored so the typer still gets the
        /// text.
        /// </summary>
        protected virtual void InitCurrentDialogLine()
        {
            if (dialogLines.Count == 0)
            {
                return;
            }

            // Each new line starts scrolled to the top.
            textScrollRect.verticalNormalizedPosition = 1;

            if (useNextDialogIndicator)
            {
                nextDialogIndicatorRef.gameObject.SetActive(false);
                nextDialogCanvasGroup.alpha = 0;
            }

            try
            {
                if (!useTextWithInput)
                {
                    if (localizeWithInputSprite)
                    {
                        localizeWithInputSprite.term = dialogLines[currentTextIndex].line;
                        localizeWithInputSprite.Refresh();
                    }
                    else if (textLocalize)
                    {
                        textLocalize.Term = dialogLines[currentTextIndex].line;
                    }
                }
                else
                {
                    this.changeInputInTextBehaviour.textTerm = dialogLines[currentTextIndex].line;
                }
            }
            catch
            {
            }
            dialogDone = false;
            string locTxt = ScriptLocalization.Get(dialogLines[currentTextIndex].line);
            if (locTxt == null)
            {
                MagicDebug.DebugLogError("Null localization for " + dialogLines[currentTextIndex].line);
            }

            // Resets speed-up from the previous line; DisplayDialog raises the step again on skip.
            testTextTyper.CharacterDisplayEachTime = 1;
            testTextTyper.TypeText(locTxt, typeDelaySpeed);
            printedCharCount = 0;
            currentPrintedLine = 0;

            realScrollLineIncrement = scrollLineIncrement;

            if (characterNameTextLocalize)
            {
                characterNameTextLocalize.Term = dialogLines[currentTextIndex].speaker.speakerData?.characterName;
            }
        }

        /// <summary>
        /// Lerps the canvas alpha from its current value to 0 over fadeDuration. t is measured from
        /// the start time, so time spent paused still counts: with fadeDuration 0.5 and a 0.3 s
        /// pause, the fade may be almost done when it resumes. The loop ends once t passes 1, then
        /// sets exactly 0.
        /// </summary>
        IEnumerator FadeOutDialogBox()
        {
            float t = 0f;
            float startTime = Time.time;
            float startValue = dialogCanvasGroup.alpha;

            while (t <= 1.0f)
            {
                yield return null;
                if (inPause)
                {
                    yield return null;
                    continue;
                }

                t = (Time.time - startTime) / fadeDuration;
                dialogCanvasGroup.alpha = Mathf.Lerp(startValue, 0f, t);
            }
            dialogCanvasGroup.alpha = 0;

            // Cleared before the optional deactivation so DialogInProgress turns false as soon as
            // the fade ends.
            fadeOutCoroutine = null;

            if (disableAfterFade)
            {
                if (myModule)
                {
                    myModule.HideUI(true);
                }

                this.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Same timing as FadeOutDialogBox, but moves alpha towards 1 and clears fadeInCoroutine
        /// when done.
        /// </summary>
        IEnumerator FadeInDialogBox()
        {
            float t = 0f;
            float startTime = Time.time;
            float startValue = dialogCanvasGroup.alpha;

            while (t <= 1.0f)
            {
                yield return null;
                if (inPause)
                {
                    yield return null;
                    continue;
                }

                t = (Time.time - startTime) / fadeDuration;
                dialogCanvasGroup.alpha = Mathf.Lerp(startValue, 1.0f, t);
            }
            dialogCanvasGroup.alpha = 1;

            fadeInCoroutine = null;
        }

        /// <summary>
        /// Runs one line: starts its portrait load, resets scrolling, then polls every frame. With
        /// confirmation, a press while typing speeds the typer up and runs onSkipActions, and a
        /// press after typing plays the confirm sound and hands over to ContinueToNextDialog.
        /// Without it, typing is sped up every frame and, once done, the line stays for
        /// dialogDuration before moving on. Paused frames do nothing.
        /// </summary>
        IEnumerator DisplayDialog()
        {
            try
            {
                SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(LoadPortrait());
            }
            catch (System.Exception exception)
            {
                MagicDebug.DebugLogException(exception, this.gameObject);
            }

            ReinitScrollRect();
            // Lets layout update for one frame before input is read.
            yield return null;

            if (needValidationForNextDialog)
            {
                while (true)
                {
                    if (inPause)
                    {
                        yield return null;
                        continue;
                    }

                    if (PlayerPressToNextDialog())
                    {
                        // Player wants to go faster till the end
                        if (dialogDone)
                        {
                            MagicAudio.SendGlobalEventOneShot(nextDialogValidSoundEvent);
                            if (continueToNextCoroutine != null)
                            {
                                SingletonMagic<CoroutineHandler>.singleton.StopCoroutine(continueToNextCoroutine);
                                continueToNextCoroutine = null;
                            }
                            continueToNextCoroutine = SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(ContinueToNextDialog());
                            // Waits for the next line or the end to finish before this loop exits.
                            yield return continueToNextCoroutine;
                            displayDialogCoroutine = null;
                            yield break;
                        }
                        else
                        {
                            testTextTyper.CharacterDisplayEachTime = characterDisplaySkipCount;

                            onSkipActions?.Execute(this);
                        }
                    }

                    yield return null;
                }
            }
            else
            {
                while (true)
                {
                    if (inPause)
                    {
                        yield return null;
                        continue;
                    }

                    if (dialogDone)
                    {
                        // Wait for first read
                        yield return new WaitForSeconds(dialogDuration);

                        if (continueToNextCoroutine != null)
                        {
                            SingletonMagic<CoroutineHandler>.singleton.StopCoroutine(continueToNextCoroutine);
                            continueToNextCoroutine = null;
                        }
                        // Pass to next dialog
                        continueToNextCoroutine = SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(ContinueToNextDialog());
                        yield return continueToNextCoroutine;
                        displayDialogCoroutine = null;
                        yield break;
                    }

                    testTextTyper.CharacterDisplayEachTime = characterDisplaySkipCount;
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Input hook that subclasses override; the base only reacts to the Return key going down
        /// this frame.
        /// </summary>
        public virtual bool PlayerPressToNextDialog()
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Input hook for manual scrolling; values past ±0.5 move the text once a line is done. The
        /// base returns 0, so it never scrolls by input.
        /// </summary>
        public virtual float PlayerPressScrollButton()
        {
            return 0f;
        }

        // It take a few frames to load sprite from addressable. Do this part asynchronously
        IEnumerator LoadPortrait()
        {
            if (dialogLines == null || dialogLines.Count <= currentTextIndex)
            {
                yield break;
            }

            if (!dialogLines[currentTextIndex].speaker.speakerPortrait.IsValid() && !dialogLines[currentTextIndex].speaker.speakerPortrait.RuntimeKeyIsValid() || portraitImage == null || string.IsNullOrEmpty(dialogLines[currentTextIndex].speaker.speakerPortrait.AssetGUID))
            {
                if (portraitImage)
                {
                    portraitImage.gameObject.SetActive(false);
                }
                yield break;
            }

            Sprite newPortraitSprite;
            if(dialogLines[currentTextIndex].speaker.speakerPortrait.IsValid())
            {
                newPortraitSprite = dialogLines[currentTextIndex].speaker.speakerPortrait.Asset as Sprite;
            }
            else
            {
                var handle = dialogLines[currentTextIndex].speaker.speakerPortrait.LoadAssetAsync<Sprite>();
                yield return handle;
                if (handle.IsDone && handle.IsValid() && handle.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                {
                    newPortraitSprite = handle.Result;
                    yield return null;
                }
                else
                {
                    portraitImage.gameObject.SetActive(false);
                    yield break;
                }
            }
            if (newPortraitSprite)
            {
                // Hide only the first time otherwise there is no data
                bool needFade = portraitImage.gameObject.activeInHierarchy;
                portraitImage.gameObject.SetActive(true);
                if (!needFade)
                {
                    portraitImage.canvasRenderer.SetAlpha(0f);
                }

                if (portraitImage != null)
                {
                    portraitImage.sprite = newPortraitSprite;

                    if (usePortraitNativeSize)
                    {
                        // Turns the sprite's pixel pivot into a normalized one: pivot (64, 0) in a
                        // 128×256 rect becomes (0.5, 0).
                        portraitRectTransform.pivot = new Vector2(newPortraitSprite.pivot.x / newPortraitSprite.rect.width, newPortraitSprite.pivot.y / newPortraitSprite.rect.height);
                        portraitRectTransform.anchoredPosition = Vector2.zero;
                        portraitImage.SetNativeSize();
                    }
                    if (portraitScaleTransform && dialogLines.Count > currentTextIndex)
                    {
                        var dialogdata = dialogLines[currentTextIndex].GetMoodParams();
                        if (dialogdata != null)
                        {
                            portraitScaleTransform.localPosition = dialogdata.portraitOffset;
                            portraitScaleTransform.localScale = new Vector3(dialogdata.portraitScale, dialogdata.portraitScale, 1f);
                        }
                    }

                    if (!needFade)
                    {
                        portraitImage.CrossFadeAlpha(1f, 0.1f, true);
                    }
                }
            }
        }

        /// <summary>
        /// Runs one frame after the advance press, moves to the next line, and either starts that
        /// line with a nested DisplayDialog or ends the dialog. At the end it always starts the
        /// fade-out and stop sound, but releases portraits, clears dialogInProgress and fires the
        /// end callbacks only while continueToNextCoroutine is still set.
        /// </summary>
        IEnumerator ContinueToNextDialog()
        {
            yield return null;
            try
            {
                if (stopUpdatableDialogAction != null)
                {
                    SingletonMagic<CoroutineHandler>.singleton.StopCoroutine(stopUpdatableDialogAction);
                    stopUpdatableDialogAction = null;
                }
            }
            catch
            {
            }
            currentTextIndex++;
            if (currentTextIndex >= dialogLines.Count)
            {
                fadeOutCoroutine = SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(FadeOutDialogBox());

                if (SingletonScriptableObject<AudioEvtList>.Instance.dialog_StopDialogOnLastOne != "")
                {
                    MagicAudio.SendGlobalEventOneShot(SingletonScriptableObject<AudioEvtList>.Instance.dialog_StopDialogOnLastOne);
                }

                if (continueToNextCoroutine == null)
                {
                    yield break;
                }

                // Release all
                for (int i = 0; i < dialogLines.Count; ++i)
                {
                    dialogLines[i].speaker.speakerPortrait.ReleaseAsset();
                }

                dialogInProgress = false;
                if (skipDialogAudioEvent != "")
                {
                    var outputEvent = skipDialogAudioEvent + SingletonScriptableObject<DialogList>.Instance.GetCurrentAudioSuffix();
                    SingletonNoEdit<DialogManagerUI>.singleton.SendDialogAudioEvent(outputEvent, soundTarget);
                }

                // The last line is passed as previous and null as next to mark the end.
                onNextLine?.Invoke(dialogLines[currentTextIndex - 1], null);
                onDialogEnd.Invoke();
            }
            else
            {
                // currentTextIndex is at least 1 here, so the previous line always exists.
                onNextLine?.Invoke(currentTextIndex > 0 ? dialogLines[currentTextIndex - 1] : null, dialogLines[currentTextIndex]);
                InitCurrentDialogLine();
                // The next line runs inside this coroutine, so each advance nests one more level
                // until the last line unwinds them.
                yield return DisplayDialog();
            }

            continueToNextCoroutine = null;
        }

        // Need to do this manually because it may not be updated before setting the verticalNormalizedPosition
        void ReinitScrollRect()
        {
            textScrollRect.normalizedPosition = Vector2.up;
            needToScroll = false;
            desiredScrollPos = 1;
        }

        /// <summary>
        /// Runs each frame when the text has more lines than lineCountBeforeScroll. While typing,
        /// each needToScroll lowers the target by one line in normalized units: content 200 high
        /// with 5 lines gives 40 per line, and viewport 120 leaves 80 scrollable, so 0.5. After
        /// typing, input scrolls by viewport height per second in the same units, times
        /// inputverticalScrollSpeed, clamped to 0–1.
        /// </summary>
        void UpdateScrollRect()
        {
            if (textMeshProRef.textInfo.lineCount <= lineCountBeforeScroll)
            {
                return;
            }
             
            if (!dialogDone && needToScroll)
            {
                float heightPerLine = textScrollRect.content.rect.height / textMeshProRef.textInfo.lineCount;
                float differenceDelta = heightPerLine / (textScrollRect.content.rect.height - textScrollRect.viewport.rect.height);
                desiredScrollPos -= differenceDelta;
                if (desiredScrollPos < 0)
                {
                    desiredScrollPos = 0;
                }
                needToScroll = false;
            }

            if (dialogDone)
            {
                // Input based scroll
                float scrollInput = PlayerPressScrollButton();
                if (scrollInput != 0 && Mathf.Abs(scrollInput) > 0.5f)
                {
                    desiredScrollPos = desiredScrollPos + scrollInput * (textScrollRect.viewport.rect.height / (textScrollRect.content.rect.height - textScrollRect.viewport.rect.height)) * inputverticalScrollSpeed * Time.unscaledDeltaTime;
                    desiredScrollPos = Mathf.Clamp(desiredScrollPos, 0f, 1f);
                }
            }

            // Eases towards the target at a rate scaled by scrollSpeed; unscaled time keeps
            // scrolling going when timeScale is 0.
            textScrollRect.normalizedPosition = Vector2.Lerp(textScrollRect.normalizedPosition, new Vector2(0, desiredScrollPos), scrollSpeed * Time.unscaledDeltaTime);
        }

        public void Update()
        {
            UpdateScrollRect();
        }

        /// <summary>
        /// Advances currentPrintedLine once the count reaches the current line's last character
        /// index and the next line has characters. Reaching line index lineCountBeforeScroll or
        /// beyond requests a one-line scroll; with the default 3, that first happens when typing
        /// enters the fourth line.
        /// </summary>
        void HandleCharacterPrinted(char arg0)
        {
            printedCharCount += testTextTyper.CharacterDisplayEachTime;
            if(currentPrintedLine + 1 < textMeshProRef.textInfo.lineInfo.Length && textMeshProRef.textInfo.lineInfo[currentPrintedLine+1].characterCount != 0 && printedCharCount >= textMeshProRef.textInfo.lineInfo[currentPrintedLine].lastCharacterIndex)
            {
                currentPrintedLine++;
                if (currentPrintedLine >= lineCountBeforeScroll)
                {
                    needToScroll = true;
                }
            }

            CheckWordActions(arg0);
        }

        /// <summary>
        /// Marks the line as typed, shows the next indicator when a press is needed, and scrolls
        /// over lines not yet reached. Example: 6 lines, currentPrintedLine 3,
        /// lineCountBeforeScroll 3 gives 6 - 4 = 2 lines, times 0.1 = 0.2 taken off the current
        /// position, stopped at 0.
        /// </summary>
        void HandlePrintCompleted()
        {
            if(useNextDialogIndicator && needValidationForNextDialog)
            {
                nextDialogIndicatorRef.gameObject.SetActive(true);
                nextDialogIndicatorRef.Play(nextDialogIndicatorAnimState);
            }

            if (textMeshProRef.textInfo.lineCount > lineCountBeforeScroll)
            {
                if (currentPrintedLine != textMeshProRef.textInfo.lineCount - 1)
                {
                    float neededScroll = textMeshProRef.textInfo.lineCount - (currentPrintedLine < lineCountBeforeScroll ? lineCountBeforeScroll : currentPrintedLine + 1);
                    neededScroll = neededScroll * realScrollLineIncrement;
                    neededScroll = textScrollRect.verticalNormalizedPosition - neededScroll;
                    textScrollRect.verticalNormalizedPosition = neededScroll < 0 ? 0 : neededScroll;
                }
            }

            dialogDone = true;
            // Copied so the delayed callback reports this line even if currentTextIndex has moved
            // on by then.
            var lineIndex = currentTextIndex;
            MagicUtility.RunAfter(() =>
            {
                onLineCompleted?.Invoke(dialogLines[lineIndex]);
            }, 1);
        }

        /// <summary>
        /// Ends the dialog early from any state: stops the display, fade and updatable-action
        /// coroutines, fades out, fires the skip audio and onDialogEnd, and clears the text. Does
        /// nothing when no dialog is running, so the end callbacks fire once.
        /// </summary>
        public void StopDialog(bool forceStop = false)
        {
            if (!dialogInProgress)
            {
                return;
            }

            if (displayDialogCoroutine != null)
            {
                SingletonMagic<CoroutineHandler>.singleton.StopCoroutine(displayDialogCoroutine);
            }
            if (fadeOutCoroutine != null)
            {
                SingletonMagic<CoroutineHandler>.singleton.StopCoroutine(fadeOutCoroutine);
            }
            if (fadeInCoroutine != null)
            {
                SingletonMagic<CoroutineHandler>.singleton.StopCoroutine(fadeInCoroutine);
            }
            if(stopUpdatableDialogAction != null)
            {
                SingletonMagic<CoroutineHandler>.singleton.StopCoroutine(stopUpdatableDialogAction);
            }
            fadeOutCoroutine = SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(FadeOutDialogBox());

            dialogInProgress = false;
            if (skipDialogAudioEvent != "")
            {
                var outputEvent = skipDialogAudioEvent + SingletonScriptableObject<DialogList>.Instance.GetCurrentAudioSuffix();
                SingletonNoEdit<DialogManagerUI>.singleton.SendDialogAudioEvent(outputEvent, soundTarget);
            }
            onDialogEnd.Invoke();
            inPause = false;

            if (SingletonScriptableObject<AudioEvtList>.Instance.dialog_StopDialogOnLastOne != "")
            {
                MagicAudio.SendGlobalEventOneShot(SingletonScriptableObject<AudioEvtList>.Instance.dialog_StopDialogOnLastOne);
            }

            textMeshProRef.text = "";
        }

        /// <summary>
        /// Freezes typing and hides the box; the guard keeps a second call from overwriting the
        /// saved alpha with 0.
        /// </summary>
        public void PauseDialog()
        {
            if (inPause)
            {
                return;
            }
            inPause = true;
            testTextTyper.Pause();

            lastAlpha = dialogCanvasGroup.alpha;
            dialogCanvasGroup.alpha = 0f;
        }

        /// <summary>
        /// Resumes typing and restores the saved alpha; ignored when not paused.
        /// </summary>
        public void UnPauseDialog()
        {
            if (!inPause)
            {
                return;
            }

            testTextTyper.UnPause();
            inPause = false;
            dialogCanvasGroup.alpha = lastAlpha;
        }

        /// <summary>
        /// Runs the configured word actions for each typed character and sets the "dialog_end"
        /// sound parameter to 0 on the first character and 1 on the last. ANY_WORD actions fire
        /// once, on a word's first letter, filtered by case; CHAR actions fire on every typed
        /// character equal to their matchingChar. Nothing runs when no WordDialogActionsDataList
        /// asset exists.
        /// </summary>
        void CheckWordActions(char currentDisplayedChar)
        {
			if (SingletonScriptableObject<WordDialogActionsDataList>.Instance != null)
			{
                if (testTextTyper.IsFirstCharacter)
                {
                    GameplaySoundParamsManager.SetCustomParamValue("dialog_end", "0");
                }
				bool isNewWord = false;
				if (char.IsLetter(currentDisplayedChar))
				{
					if (currentPrintedWord == null)
					{
						isNewWord = true;
						RegisterCurrentPrintedWord(currentDisplayedChar);
					}
				}
				else
				{
                    currentPrintedWord = null;
                }

				foreach (WordDialogActionsDataList.WordAction action in SingletonScriptableObject<WordDialogActionsDataList>.Instance.wordActions)
				{
					switch (action.matchingType)
					{
						case WordDialogActionsDataList.WordAction.EMatchingType.ANY_WORD:
                            if (isNewWord)
                            {
                                var launchCurrentAction = false;
                                switch (action.matchingCase)
                                {
                                    case WordDialogActionsDataList.WordAction.EWordCaseType.ANY_CASE:
                                        launchCurrentAction = true;
                                        break;
                                    case WordDialogActionsDataList.WordAction.EWordCaseType.LOWER:
                                        // A single capital letter is not fully upper, so a word
                                        // like "I" counts as lower case.
                                        launchCurrentAction = !IsFullyUpper(currentPrintedWord);
                                        break;
                                    case WordDialogActionsDataList.WordAction.EWordCaseType.UPPER:
                                        launchCurrentAction = IsFullyUpper(currentPrintedWord);
                                        break;
                                }
                                if (launchCurrentAction)
                                {
                                    action.actionsToLaunch.Execute(this);
								}
                            }
							break;
						case WordDialogActionsDataList.WordAction.EMatchingType.CHAR:
							if (currentDisplayedChar == action.matchingChar)
							{
								action.actionsToLaunch.Execute(this);
							}
							break;
					}
				}

                if (testTextTyper.IsLastCharacter)
                {
                    GameplaySoundParamsManager.SetCustomParamValue("dialog_end", "1");
                }
            }
        }

        /// <summary>
        /// Builds the full word early by reading ahead in the typer's CurrentText from
        /// printedCharCount + 1 until a non-letter or the end, so case rules can use the whole
        /// word.
        /// </summary>
        void RegisterCurrentPrintedWord(char currentChar)
        {
            currentPrintedWord = currentChar.ToString();
            for (int i = printedCharCount + 1; i < testTextTyper.CurrentText.Length && char.IsLetter(testTextTyper.CurrentText[i]); i++)
            {
                currentPrintedWord += testTextTyper.CurrentText[i].ToString();
            }
        }

        /// <summary>
        /// True only for words of two or more characters that are all upper case: "HP" is true,
        /// "Hp" and "A" are false.
        /// </summary>
        bool IsFullyUpper(string word)
        {
			if (word == null || word.Length <= 1)
			{
                return false;
			}
			var isFullyUpper = true;
            foreach (var character in word)
			{
                if (!char.IsUpper(character))
				{
                    isFullyUpper = false;
                    break;
				}
			}

            return isFullyUpper;
        }
	}
}
