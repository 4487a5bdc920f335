/*
 * Returns the effect's GameObject to the pool only after both deactivation and the finished
 * callback have happened, in either order; both flags are cleared before release so reuse starts
 * fresh.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
[System.Serializable]
public class FXOptionReleaseOnDeactivation:FXOptionReleaseBase{bool deactivated=false;bool emittersAndAnimatorsOver=false;public override void OnDeactivation(){base.OnDeactivation();deactivated=true;CheckAllConditions();}protected override void AllFinished(){emittersAndAnimatorsOver=true;CheckAllConditions();}private void CheckAllConditions(){if(deactivated&&emittersAndAnimatorsOver){deactivated=false;emittersAndAnimatorsOver=false;PoolManager.Release(FX.gameObject);}}}
