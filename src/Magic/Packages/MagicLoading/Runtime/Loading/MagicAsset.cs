using System;
using UnityEngine;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    // A prefab or asset referenced by its addressable key (guid)
    [Serializable]
    public class MagicAsset
    {
        [SerializeField]
        private string guid = "";

        public string AssetName = "";

        public MagicAsset()
        {
        }

        public MagicAsset(string guid)
        {
            this.guid = guid;
        }

        public string Guid
        {
            get { return guid; }
        }

        public bool RuntimeKeyIsValid()
        {
            return !string.IsNullOrEmpty(guid);
        }

        public override bool Equals(object obj)
        {
            return obj is MagicAsset other && other.guid == guid;
        }

        public override int GetHashCode()
        {
            return guid == null ? 0 : guid.GetHashCode();
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(AssetName) ? guid : AssetName;
        }
    }
}
