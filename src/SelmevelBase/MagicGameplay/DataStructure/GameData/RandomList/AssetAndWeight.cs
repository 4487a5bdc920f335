/*
 * Wraps one MagicAsset as a weighted leaf of the random-list tree. It adds that asset when assets
 * are collected, and it matches a search by checking each space-separated term against the asset
 * name.
 */
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Helpers;

[System.Serializable]
public class AssetAndWeight: ObjectAndWeight
{
    #region Fields & Properties

    public MagicAsset asset = new MagicAsset();

    public override string EditorDescription => $"ASSET => {(asset != null? asset.AssetName : "<None>")}";

    #endregion

    #region Constructor

    public AssetAndWeight(){}
    public AssetAndWeight(AssetAndWeight toCopy) : base(toCopy)
    {
        // Takes over the source's asset after the base constructor has carried the weight state
        // across.
        asset = toCopy.asset;
    }

    #endregion


    #region Methods

    public override void FillAllAssets(ref List<MagicAsset> allAssetsList)
    {
        allAssetsList.Add(asset);
    }

    public override bool IsMatch(string searchString)
    {
        string[] strings = searchString.Split(' ');
        foreach (string s in strings)
        {
            // Each term must appear in the asset name, ignoring case. One miss returns false, and
            // a null asset matches any search.
            if (asset != null && asset.AssetName.IndexOf(s, System.StringComparison.CurrentCultureIgnoreCase) < 0)
                return false;
        }
        return true;
    }

    #endregion
}
