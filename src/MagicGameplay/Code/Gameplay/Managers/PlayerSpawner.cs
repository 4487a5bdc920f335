/*
 * Keeps the static list of spawned player controllables and the roster of choosable characters in
 * availablePlayers, and uses PlayerHardwareHandler's slots to tie each player to a controller id.
 * AddSpawnedPlayer stores a player in the live list and in its slot. When the count goes from zero
 * to some, it runs the first-spawn hook, sets the load scheduler flag, unloads unused assets and
 * resets the time scale; RemovePlayer runs the matching teardown when the list empties.
 * UnspawnPlayer frees a slot's roster entry and returns its controller to the pool, and a second
 * list gathers live players without dropping dead ones.
 */
using System.Collections.Generic;
using System;
using I2.Loc;
using Magic.Completion;
using Magic.Gameplay.Statistics;
using UnityEngine;
using Magic.Tools;
using MagicLoading.LoadingSystem;
using CYVATRA.MagicRoomEditor;
using Sirenix.OdinInspector;

using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;

public static class PlayerSpawner
{

    #region Classes

    public enum ForceModeGetPlayerPrefab
    {
        None = 0,
        Prefab,
        Hardware
    }

    /// <summary>
    /// Character entry edited in the inspector; the prefab object is neither serialized nor shown,
    /// and only its asset bundle name is stored.
    /// </summary>
    [Serializable]
    public class PlayerAndPrefabs
    {
        public string Name;
        public int index;

        [Serializable]
        public class PlayerPrefab
        {
            public PlayerSpawner.PlayerSubType subType;
            [HideInInspector]
            [NonSerialized]
            public GameObject prefab;

            [AssetBundleAttribute]
            public string prefabAssetBundle;
        }

        public bool adventureAvailable = true;
        public PlayerSpawner.PlayerAndPrefabs.PlayerPrefab[] prefabs;

        public bool blocked;

        public PlayerSpawner.PlayerSubType overridePlayerSubTypeIndex;
    }

    public class AvailablePlayer
    {
        public PlayerAndPrefabs playerPrefabs;
        public SpawningInfo spawningInfo;
        public int controllerIndex;
        public bool choosed;
        public bool locked;
        private bool available;

        /// <summary>
        /// True only when the stored flag is set, the entry is not locked and lastLifeRatio is
        /// above zero. For example, a ratio of 0 keeps the entry unavailable even after
        /// ReleaseThisPlayer sets the flag.
        /// </summary>
        public bool Available
        {
            get => !locked && !(spawningInfo.lastLifeRatio <= 0f) && available;
            set => available = value;
        }

        public AvailablePlayer()
        {
            Available = true;
            // -1 marks an entry that no controller holds; ReleaseThisPlayer and UnspawnPlayer
            // reset it to this value.
            controllerIndex = -1;
            spawningInfo = new SpawningInfo();
            choosed = false;
            locked = false;
        }
    }

    public class RespawnInfo
    {
        /// <summary>
        /// -1 means no character is chosen; DesactivateHardware then falls back to
        /// firstChooseIndex.
        /// </summary>
        public int choosePlayerIndex = -1;
        public Coroutine firstSpawnRoutine;
        public bool willRespawnSoon;
        public bool nothingToDoNext;
        public float timeSinceLastStickMoveChooseNextPlayer;
        public float timeSinceDead;
        public bool soundEventDone;
    }

    public class SpawningInfo
    {
        public float lastLifeRatio = 1f;
        public float lastPowerUpRatio;

        /// <summary>
        /// onlyLife keeps the power-up ratio. For example, Reset(true, 0.5f) sets life to 0.5 and
        /// leaves lastPowerUpRatio as it was, while Reset() sets 1 and 0.
        /// </summary>
        public void Reset(bool onlyLife = false, float newLifeRatio = 1f)
        {
            lastLifeRatio = newLifeRatio;
            if (!onlyLife)
            {
                lastPowerUpRatio = 0f;
            }
        }
    }

    public class ChangePlayerData
    {
        public Vector2 lastPos = Vector2.zero;
        public Vector2 velocity;
        public int availableJumps;
        public float spriteDirection;

        /// <summary>
        /// One shared instance: each GetTransferData call overwrites and returns the same object,
        /// so copy its fields before taking a second capture.
        /// </summary>
        static ChangePlayerData data = new ChangePlayerData();

        public static ChangePlayerData GetTransferData(UserControllableSimple controller, JumpController jumpC)
        {
            data.lastPos = controller.movementHandler.GetPosition();
            data.velocity = controller.movementHandler.Velocity;
            data.availableJumps = jumpC != null ? jumpC.AvailableJumps : 0;
            data.spriteDirection = controller.uturnHandler.GetSpriteDirection();
            return data;
        }

        /// <summary>
        /// Applies velocity, jumps and facing; lastPos is not applied here.
        /// </summary>
        public static void SetTransferData(UserControllableSimple controller, ChangePlayerData data, JumpController jumpC)
        {
            controller.movementHandler.Velocity = data.velocity;
            if (jumpC != null)
                jumpC.AvailableJumps = Mathf.Clamp(data.availableJumps, 0, jumpC.MaxPossibleJumps - 1);
            if (data.spriteDirection != controller.uturnHandler.GetSpriteDirection())
                controller.uturnHandler.FlipCharacter(true);
        }
    }

    #endregion Classes

    #region Fields

    /// <summary>
    /// Runs with the new player when the live list goes from empty to non-empty.
    /// </summary>
    public static Action<UserControllableSimple> ToDoOnFirstPlayerSpawn;
    public static Action ToDoOnLastPlayerUnSpawn;
    public static AvailablePlayer[] availablePlayers;
    /// <summary>
    /// Holds live players only; CleanSpawnedPlayers drops null and dead entries, and
    /// EffectiveDestroyPlayer removes unspawned ones.
    /// </summary>
    private static List<UserControllableSimple> spawnedPlayers = new List<UserControllableSimple>();
    /// <summary>
    /// Filled from the live list by its getter, which never removes dead players.
    /// </summary>
    private static List<UserControllableSimple> spawnedPlayersAndDeadPlayers = new List<UserControllableSimple>();
    #endregion Fields

    #region Enums

    public enum PlayerSubType
    {
        Normal = 0,
    }

    public enum SkinChangeException
    {
        None = 0,
        NotThisOne = 1,
        OnlyThisOne = 2
    }

    #endregion Enums

    #region Properties

    public static List<UserControllableSimple> SpawnedPlayers
    {
        get => spawnedPlayers;
        set
        {
            spawnedPlayers = value;
            CleanSpawnedPlayers();
        }
    }

    /// <summary>
    /// Walks forward and steps i back after each RemoveAt, so the element shifted into slot i is
    /// also checked; a null list is replaced by an empty one.
    /// </summary>
    public static void CleanSpawnedPlayers()
    {
        if (spawnedPlayers == null)
            spawnedPlayers = new List<UserControllableSimple>();

        for (int i = 0; i < spawnedPlayers.Count; i++)
        {
            if (spawnedPlayers[i] == null || spawnedPlayers[i].healthManager.IsDead)
            {
                spawnedPlayers.RemoveAt(i);
                i--;
            }
        }
    }

    public static List<UserControllableSimple> SpawnedPlayersAndDeadPlayers
    {
        get
        {
            if (spawnedPlayersAndDeadPlayers != null)
            {
                if (spawnedPlayers != null)
                {
                    // Merging runs only while this list is shorter than the live list, and adds
                    // only live players not already present.
                    if (spawnedPlayersAndDeadPlayers.Count < spawnedPlayers.Count)
                    {
                        for (int i = 0; i < SpawnedPlayers.Count; i++)
                        {
                            if (!spawnedPlayersAndDeadPlayers.ContainsCustom(SpawnedPlayers[i]))
                                spawnedPlayersAndDeadPlayers.Add(SpawnedPlayers[i]);
                        }
                    }
                }
            }

            // When the field is null, a new empty list is returned but not stored.
            if (spawnedPlayersAndDeadPlayers == null)
                return new List<UserControllableSimple>();
            return spawnedPlayersAndDeadPlayers;
        }
        set
        {
            spawnedPlayersAndDeadPlayers = value;
            for (int i = 0; i < spawnedPlayersAndDeadPlayers.Count; i++)
            {
                if (spawnedPlayersAndDeadPlayers[i] == null)
                {
                    spawnedPlayersAndDeadPlayers.RemoveAt(i);
                    i--;
                }
            }
        }
    }
    #endregion Properties

    #region Methods

    public static void UnparentPlayers()
    {
        for (int i = 0; i < SpawnedPlayers.Count; i++)
        {
            try
            {
                // Each player is moved under the RegisterControllerHandler object and then to the
                // scene root; a failure is logged and the loop goes on to the next player.
                SpawnedPlayers[i].controller.transform.SetParent(SingletonMagic<RegisterControllerHandler>.singleton.transform);
                SpawnedPlayers[i].controller.transform.SetParent(null);
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogException(e);
            }
        }
    }

    public static void AddSpawnedPlayer(UserControllableSimple controllable)
    {
        // The count is taken before adding, so the first-spawn branch fires only on the change
        // from zero.
        int prevCount = spawnedPlayers.Count;
        spawnedPlayers.AddUniqueList(controllable);
        // The slot of the player's controller holds it, as EffectiveDestroyPlayer empties it
        if (controllable.PlayerInput != null)
        {
            int id = controllable.PlayerInput.id;
            PlayerHardwareHandler.hardwareController[id] ??= new PlayerHardwareHandler.HardwareControllerAndInfo { index = id };
            PlayerHardwareHandler.hardwareController[id].spawnedPlayer = controllable;
        }
        if (prevCount <= 0 && SpawnedPlayers.Count > 0)
        {
            SingletonNoEdit<LoadScheduler>.singleton.AtLeastOnePlayerInLoadedScenes = true;
            // A throwing hook is logged, so the asset unload and time-scale reset still run.
            try
            {
                ToDoOnFirstPlayerSpawn?.Invoke(controllable);
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogException(e);
            }

            Resources.UnloadUnusedAssets();
            TimeManager.ResetTimeScale();
        }
    }

    public static void RemovePlayer(UserControllableSimple controllable)
    {
        // Goes through the property, which does not clean the list.
        SpawnedPlayers.Remove(controllable);
        // Fires on every call that leaves the list empty, including when it was already empty or
        // the player was not in it.
        if (spawnedPlayers.Count <= 0)
        {
            ToDoOnLastPlayerUnSpawn?.Invoke();
            SingletonNoEdit<LoadScheduler>.singleton.AtLeastOnePlayerInLoadedScenes = false;
        }
    }

    public static GameObject GetPlayerTypePrefab(int playerTypeIndex, int hardwareIndex, ForceModeGetPlayerPrefab forceModeGetPlayerPrefab = ForceModeGetPlayerPrefab.None)
    {
        return null;
    }


    public static bool IsAtLeastTwoCharacterSpawn()
    {
        // Reading the property first brings activeHardwareController in step with the slots before
        // the field is walked; the result is true once two active slots have a spawned player.
        if (PlayerHardwareHandler.ActiveHardwareController.Count <= 1)
            return false;

        int currentCount = 0;
        foreach (var item in PlayerHardwareHandler.activeHardwareController)
        {
            if (item.spawnedPlayer != null)
                currentCount++;
        }

        if (currentCount >= 2)
            return true;

        return false;
    }

    public static void ReleaseThisPlayer(int index)
    {
        // Negative indices, such as the -1 "none" marker, are ignored.
        if (index >= 0)
        {
            availablePlayers[index].Available = true;
            availablePlayers[index].choosed = false;
            availablePlayers[index].controllerIndex = -1;
        }
    }

    public static void InstanciateSpawnFX(Vector2 fxPos, UserControllableSimple controller)
    {
        FxSpawner.SpawnFx(FxList.FxListRef.fxReferences.fxOnSpawnPlayer, fxPos, Quaternion.identity, true, controller.movementHandler, controller.anim);
    }

    public static void UnspawnPlayer(int id)
    {
        // id must be one of the four slot ids and its slot must exist; otherwise nothing happens.
        if (PlayerHardwareHandler.possibleId.Contains(id) && PlayerHardwareHandler.hardwareController[id] != null)
        {
            UserControllableSimple toDestroy = PlayerHardwareHandler.hardwareController[id].spawnedPlayer;

            if (toDestroy != null)
            {
                // Only a player-controlled controllable frees its roster entry, which is indexed
                // by GetIdPlayerUI_ID.
                if (toDestroy.IsControlledByPlayer())
                {
                    toDestroy.GetIdPlayerUI_ID();
                    availablePlayers[toDestroy.GetIdPlayerUI_ID()].Available = true;
                    availablePlayers[toDestroy.GetIdPlayerUI_ID()].choosed = false;
                    availablePlayers[toDestroy.GetIdPlayerUI_ID()].controllerIndex = -1;
                }
                SingletonNoEdit<PlayerOverrideAnimationManager>.singleton.ReinitOverrideAnimForPlayerIndex(id);
                EffectiveDestroyPlayer(toDestroy);
            }
        }
    }

    /// <summary>
    /// Hides the player, removes it from the live list only, returns its controller to the pool and
    /// empties the slot of its input id. It does not call RemovePlayer, so the last-unspawn hook is
    /// not fired from here.
    /// </summary>
    static void EffectiveDestroyPlayer(UserControllableSimple toDestroy)
    {
        if (toDestroy == null) return;
        int playerInputIndex = toDestroy.PlayerInput.id;
        
        toDestroy.Invisible = true;
        spawnedPlayers.Remove(toDestroy);
        PoolManager.Release(toDestroy.controller.pooled);
        PlayerHardwareHandler.hardwareController[playerInputIndex].spawnedPlayer = null;
    }

    public static void UnspawnAllPlayers()
    {
        for (int i = 0; i < PlayerHardwareHandler.possibleId.Count; i++)
        {
            UnspawnPlayer(PlayerHardwareHandler.possibleId[i]);
        }
    }

    /// <summary>
    /// The list is not cleaned here, so the first entry may be a dead player;
    /// AtLeastOneSpawnedAlivePlayer checks this entry only.
    /// </summary>
    public static UserControllableSimple GetFirstPlayer()
    {
        if (SpawnedPlayers.Count > 0)
            return SpawnedPlayers[0];
        return null;
    }

    public static bool AtLeastOneSpawnedPlayer()
    {
        return GetFirstPlayer() != null;
    }

    public static bool AtLeastOneSpawnedAlivePlayer()
    {
        var firstPlayer = GetFirstPlayer();
        if (firstPlayer && !firstPlayer.healthManager.IsDead)
            return true;

        return false;
    }

    /// <summary>
    /// Linear search comparing controller references; GetControllablePlayer below does the same and
    /// returns the match.
    /// </summary>
    public static bool IsSpawnedPlayer(MagicCustomController controller)
    {
        for (int i = 0; i < SpawnedPlayers.Count; i++)
        {
            if (SpawnedPlayers[i].controller == controller)
                return true;
        }
        return false;
    }

    public static UserControllableSimple GetControllablePlayer(MagicCustomController controller)
    {
        for (int i = 0; i < SpawnedPlayers.Count; i++)
        {
            if (SpawnedPlayers[i].controller == controller)
                return SpawnedPlayers[i];
        }
        return null;
    }
    #endregion Methods

    public static bool CanSpawnPlayer { get; set; } = true;
}
