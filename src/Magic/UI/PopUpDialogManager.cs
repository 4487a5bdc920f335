/*
 * Looks up a dialog by category and name in PopUpDialogList. It then starts the dialog's lines on
 * the chosen DialogTextUI preset, passing timeBeforeHide on.
 */
namespace Magic.UI
{
    // Shows a pop-up dialog on one of its text presets for a while
    public class PopUpDialogManager : SingletonNoEdit<PopUpDialogManager>
    {
        public DialogTextUI[] presets = new DialogTextUI[0];

        public void OpenPopUpDialog(string category, string dialogName, int preset, float timeBeforeHide)
        {
            OpenPopUpDialog(PopUpDialogList.Instance.GetDialog(category, dialogName), preset, timeBeforeHide);
        }

        public void OpenPopUpDialog(DialogData dialog, int preset, float timeBeforeHide)
        {
            // A missing dialog, a dialog without line data, or a preset index outside the array
            // does nothing.
            if (dialog == null || dialog.dialogLinesData == null || preset < 0 || preset >= presets.Length)
            {
                return;
            }
            presets[preset].Init(dialog.dialogLinesData.dialogLines, false, timeBeforeHide);
        }
    }
}
