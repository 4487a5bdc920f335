/*
 * A speech-balloon version of DialogTextUI that advances lines by outside request or a one-time
 * callback, and picks a small or normal balloon animation from the typed text's length.
 */
using I2.Loc;
using Magic;
using Magic.Helpers;
using System;
using UnityEngine;

namespace Magic.UI
{
    public class SpeechBalloonDialogTextUI : DialogTextUI
    {
        public bool InputNextWasDoneFromOutside { get; set; }

        public int characterCountConsideredAsSmall = 30;
        public Animator sizeAnimator;
        public string smallSizeAnim = "SmallSizeSpeechBalloon";
        public string normalSizeAnim = "NormalSizeSpeechBalloon";

        bool isActionDone = false;

        public Action ToDoOnDialogDone;

        public override bool PlayerPressToNextDialog()
        {
            if (!dialogDone)
            {
                isActionDone = false;
                return true;
            }

            if (InputNextWasDoneFromOutside)
            {
                InputNextWasDoneFromOutside = false;
                return true;
            }

            if (ToDoOnDialogDone != null && !isActionDone)
            {
                ToDoOnDialogDone.Invoke();
            }
            isActionDone = true;
            return false;
        }

        protected override void InitCurrentDialogLine()
        {
            base.InitCurrentDialogLine();

            if (sizeAnimator)
            {
                // Subtracts 18 from the typer's text length; 40 characters gives 22, which is
                // below 30 and plays the small animation.
                int characterCount = (testTextTyper.printingText.Length - 18);
                if (characterCount < characterCountConsideredAsSmall)
                {
                    sizeAnimator.Play(smallSizeAnim);
                }
                else
                {
                    sizeAnimator.Play(normalSizeAnim);
                }
            }
        }

    }
}
