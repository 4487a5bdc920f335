/*
 * Serializable set of FX assets for shared gameplay moments, held by FxList.fxReferences.
 */
using System;
using Magic.Packages.MagicLoading.Runtime.Loading;

[Serializable]
public class GlobalFxReferences
{
	public MagicAsset fxOnSpawnPlayer;

	public MagicAsset spawnEnemy;

	public MagicAsset onTeleportPlayer;

	public MagicAsset onLanding;
}
