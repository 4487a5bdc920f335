using UnityEngine;

namespace Magic.Helpers
{
    // A string that names an asset bundle
    public class AssetBundleAttribute : PropertyAttribute
    {
    }
}
