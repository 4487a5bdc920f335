/*
 * Abstract project-wide gameplay settings asset, reached through a singleton, that holds tuning
 * flags and render flags; subclasses supply GetElapsedTime.
 */
using Magic.Globals;
using Magic;
using MagicLight;
using Sirenix.OdinInspector;
using UnityEngine;
using Magic.Packages.MagicLoading.Runtime.Loading;

public abstract class GameplayHandler : SingletonScriptableObject<GameplayHandler>
{
    public bool animEventsOverridedBySpine;

    public string[] ignoreDestroyProjectileTags = new string[] { };

    public int attackSubBehaviorDataUniqueIdOffsetPerProject = 0;

    public bool handleSlopes;
    public bool handleMovingPlatforms;

    public float playerDamageMultiplier = 1f;

    public Flag debugRenderFlag;

    public Flag placeHolderRenderFlag;

    public Flag finalRenderFlag;

    private int groundLayer;

    public abstract float GetElapsedTime();

    public override void Awake()
    {
        base.Awake();
        // Each unload end clears FightColliderIgnoreManager.OnNewDamageReceiver. The ground layer
        // index is cached once, and NameToLayer gives -1 if no Ground layer exists.
        LoadSchedulerNotifier.OnUnloadEnd += () => { FightColliderIgnoreManager.OnNewDamageReceiver = null; };
        this.groundLayer = LayerMask.NameToLayer("Ground");
    }

    public virtual void Update()
    {
        // Spawned-player cleanup runs on every Update call.
        PlayerSpawner.CleanSpawnedPlayers();
    }

    public int GetGroundLayer()
    {
        return this.groundLayer;
    }
}
