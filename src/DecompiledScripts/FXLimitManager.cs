/*
 * Caps how many instances of an FX asset one controller can have alive at once. CanLaunchFx finds
 * or creates a tracker per asset and controller and answers whether another spawn is allowed.
 * OnFxSpawned then adds the spawned CharacterFX to that tracker, and the tracker removes it when
 * the FX raises OnFXRelease. So CanLaunchFx must run before OnFxSpawned for a spawn to be counted.
 * When no manager exists, every launch is allowed.
 */
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;

public class FXLimitManager : SingletonNoEdit<FXLimitManager> {
    public class FXLimitInstance {
        public FXLimitManagerData.FXLimitData limitData;
        public MagicCustomController spawnedController;
        public List<CharacterFX> spawnedFxs = new List<CharacterFX>();

        public FXLimitInstance(FXLimitManagerData.FXLimitData limitData, MagicCustomController spawnedController) {
            this.limitData = limitData;
            this.spawnedController = spawnedController;
        }

        public void AddFx(CharacterFX fx) {
            spawnedFxs.Add(fx);
            // Subscribing to release keeps the count accurate, since OnFxRelease removes the FX
            // and unsubscribes.
            fx.OnFXRelease += OnFxRelease;
        }

        public bool IsAtMaxLimit() {
            // With a limit of 5, five live instances count as at the limit and block the next
            // launch.
            return spawnedFxs.Count >= limitData.maxSimultaneousLimit;
        }

        private void OnFxRelease(CharacterFX fx) {
            fx.OnFXRelease -= OnFxRelease;
            spawnedFxs.Remove(fx);
        }
    }

    public static bool Exists => singleton != null;

    public FXLimitManagerData data;

    private Dictionary<MagicAsset, List<FXLimitInstance>> currentLimits = new Dictionary<MagicAsset, List<FXLimitInstance>>();

    public static bool CanLaunchFx(MagicAsset fx, MagicCustomController controller) {
        if (!Exists)
            return true;
        List<FXLimitInstance> fxLimitInstances = null;
        FXLimitManagerData.FXLimitData currentFxLimitData = null;

        // An existing tracker for this controller decides on its own.
        if (singleton.currentLimits.TryGetValue(fx, out fxLimitInstances)) {
            foreach (FXLimitInstance instance in fxLimitInstances) {
                if (instance.spawnedController == controller) {
                    return !instance.IsAtMaxLimit();
                }
            }
        }

        // No tracker yet: assets without configured limit data are allowed and stay untracked.
        currentFxLimitData = singleton.data.GetFxLimit(fx);

        if (currentFxLimitData == null)
            return true;

        // The list is created only when the asset has no entry yet; otherwise the new tracker
        // joins other controllers' trackers.
        if (fxLimitInstances == null) {
            fxLimitInstances = new List<FXLimitInstance>();
            singleton.currentLimits.Add(fx, fxLimitInstances);
        }

        // A fresh tracker starts empty, so the first launch for a controller is always allowed.
        var newInstance = new FXLimitInstance(currentFxLimitData, controller);
        fxLimitInstances.Add(newInstance);
        
        return true;
    }

    public static void OnFxSpawned(MagicAsset fxAsset, MagicCustomController controller, CharacterFX instanceFx) {
        if (!Exists || instanceFx == null)
            return;

        List<FXLimitInstance> fxLimitInstances = null;

        if (!singleton.currentLimits.TryGetValue(fxAsset, out fxLimitInstances))
            return;
        // Nothing is counted unless CanLaunchFx has already created a tracker for this asset and
        // controller.
        foreach (FXLimitInstance instance in fxLimitInstances) {
            if (instance.spawnedController == controller) {
                instance.AddFx(instanceFx);
            }
        }
    }
}
