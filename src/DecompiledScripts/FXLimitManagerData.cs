/*
 * Holds per-asset simultaneous-instance caps; GetFxLimit returns the first entry whose asset
 * equals the given one, or null, meaning unlimited.
 */
using System;
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;

public class FXLimitManagerData : GameData {
    [Serializable]
    public class FXLimitData {
        public MagicAsset fxAsset;
        public int maxSimultaneousLimit = 5;
    }

    public List<FXLimitData> fxLimits = new List<FXLimitData>();

    public FXLimitData GetFxLimit(MagicAsset fx) {
        foreach (var limit in fxLimits) {
            if (limit.fxAsset == fx) {
                return limit;
            }
        }

        return null;
    }
}
