/*
 * Wraps an addressable AssetReference and identifies it by its GUID. Two MagicAsset objects that
 * point at the same asset are equal and hash alike, which lets ResourceManager key its loads by
 * them.
 */
using System;
using UnityEngine.AddressableAssets;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    // A prefab or asset of the game, loaded through its addressable reference
    [Serializable]
    public class MagicAsset
    {
        public AssetReference asset = new AssetReference();

        public string AssetName = "";

        public MagicAsset()
        {
        }

        public MagicAsset(string guid)
        {
            asset = new AssetReference(guid);
        }

        public string Guid
        {
            // A null reference reads as an empty GUID, so all such assets compare equal.
            get { return asset != null ? asset.AssetGUID : ""; }
        }

        public bool RuntimeKeyIsValid()
        {
            return asset != null && asset.RuntimeKeyIsValid();
        }

        public override bool Equals(object obj)
        {
            return obj is MagicAsset other && other.Guid == Guid;
        }

        public override int GetHashCode()
        {
            return Guid == null ? 0 : Guid.GetHashCode();
        }
    }
}
