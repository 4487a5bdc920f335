/*
 * Once the release base reports everything finished, deactivates the effect, resets a
 * "CleanRelease" tag to "Untagged", and returns its GameObject to the pool.
 */
using CYVATRA;using Magic.Packages.MagicLoading.Runtime.Loading;
[System.Serializable]
public class FXOptionReleaseAfterAnimationOrEmitter:FXOptionReleaseBase{protected override void AllFinished(){FX.Deactivate();if(FX.gameObject.tag=="CleanRelease"){FX.gameObject.tag="Untagged";}PoolManager.Release(FX.gameObject);}}
