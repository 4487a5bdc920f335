using UnityEngine;

namespace Magic.Packages.MagicLoading.Runtime.Attributes
{
    // Shows a field in the inspector without letting it be edited
    public class MagicReadOnlyAttribute : PropertyAttribute
    {
    }
}
