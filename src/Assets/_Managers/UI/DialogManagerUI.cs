/*
 * Shows story dialogs through one DialogTextUI instance that it creates once. It relays that
 * component's line and end callbacks to its own public actions. It also keeps a single dialog
 * sound playing at a time, replacing the previous one on each new request. Any dialog still in
 * progress is forced to stop when a scene unload finishes.
 */
using System;
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

namespace Magic.UI
{
    public class DialogManagerUI : SingletonNoEdit<DialogManagerUI>
    {
        public bool IsInBubbleDialog { get; set; } = false;
        public GameObject storyTextPrefab;
        public MagicAsset speechBallonStoryTextPrefab;
        
        /// <summary>
        /// Listeners registered here are called through the relays below, so subscribers do not
        /// need a reference to the text component.
        /// </summary>
        public Action onDialogEnd;
        public Action<DialogLine, DialogLine> onNextLine;
        public Action<DialogLine> onLineCompleted;
        
        /// <summary>
        /// The last dialog sound that was started, kept so the next request can cut it off.
        /// </summary>
        private FMOD.Studio.EventInstance dialogSoundEvtInstance;
        private DialogTextUI storyText;

        public override void Awake()
        {
            base.Awake();
            
            // The text component is created under this object, then hidden and made fully
            // transparent until a dialog is launched.
            storyText = Instantiate(storyTextPrefab, this.transform).GetComponent<DialogTextUI>();
            storyText.gameObject.SetActive(false);
            storyText.dialogCanvasGroup.alpha = 0;
            storyText.onDialogEnd += OnDialogEnd;
            storyText.onNextLine += OnNextLine;
            storyText.onLineCompleted += OnLineCompleted;
            // Ensures a dialog left open across a load is stopped with the forced flag.
            LoadSchedulerNotifier.OnUnloadEnd += ForceEndOfDialogOnUnload;
        }

        public void LaunchDialog(List<DialogLine> dialogLines, bool needConfirmation, float dialogDuration = -1, Transform target = null, bool unPause = false, GameObject cutscene = null, bool removeBackGround = false)
        {
            // Launching fails silently if the text component was not created or there are no
            // lines.
            if (storyText == null || dialogLines.Count <= 0)
            {
                return;
            }
            
            storyText.gameObject.SetActive(true);
            storyText.Init(dialogLines, needConfirmation, dialogDuration, target, unPause, cutscene, removeBackGround, "");
        }

        public void SendDialogAudioEvent(string evt, Transform target)
        {
            // The previous sound is stopped immediately, so overlapping lines never play two
            // sounds at once.
            MagicAudio.StopEvent(dialogSoundEvtInstance, FMOD.Studio.STOP_MODE.IMMEDIATE, true);
            
            if (target == null)
            {
                // With no target the sound is global; otherwise it is attached to the target's
                // transform.
                dialogSoundEvtInstance = MagicAudio.SendGlobalEventOneShot(evt);
            }
            else
            {
                dialogSoundEvtInstance = MagicAudio.SendEventOneShot(evt, target, "");
            }
        }

        public void EndOfDialog()
        {
            // Stopping is skipped when no dialog is running; this path passes false, unlike the
            // unload path.
            if (storyText.DialogInProgress)
            {
                storyText.StopDialog(false);
            }
        }

        public void ForceEndOfDialogOnUnload()
        {
            if (storyText.DialogInProgress)
            {
                storyText.StopDialog(true);
            }
        }

        public bool IsDialogActive()
        {
            return storyText.DialogInProgress;
        }
        
        private void OnNextLine(DialogLine oldLine, DialogLine nextLine)
        {
            // The null-conditional call lets lines advance even when nothing is subscribed.
            onNextLine?.Invoke(oldLine, nextLine);
        }

        private void OnDialogEnd()
        {
            onDialogEnd?.Invoke();
        }

        private void OnLineCompleted(DialogLine line)
        {
            onLineCompleted?.Invoke(line);
        }

        public void LaunchDebugDialog(DialogData dialogData)
        {
            // Debug dialogs always require confirmation and use the defaults for every other
            // option.
            SingletonNoEdit<DialogManagerUI>.singleton.LaunchDialog(dialogData.dialogLinesData.dialogLines, true);
        }
    }
}
