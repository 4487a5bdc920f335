/*
 * Settings that EnemyUIBehavior reads through CurrentData: which life bar mode is on, the
 * over-head bar's asset name and offset, and its auto-hide delay in seconds.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;


public class EnemyUIData:GameData
{
    public bool useLifeBar;
    public Vector2 lifeBarOffset;
    
    public bool useBossLifeBar;
    public float hideLifebarAfter = 1.5f;
    public string lifeBarAssetName = "OverHeadLifeBar";


}
