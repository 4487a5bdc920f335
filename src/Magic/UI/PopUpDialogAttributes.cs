using UnityEngine;

namespace Magic.UI
{
    // Inspector choice among the categories of the PopUpDialogList
    public class PopUpDialogCategoryAttribute : PropertyAttribute
    {
    }

    // Inspector choice among the dialogs of the PopUpDialogList
    public class PopUpDialogAttribute : PropertyAttribute
    {
    }
}
