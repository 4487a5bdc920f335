/*
 * Tracks four controller slots, indexed by player input id, each holding a
 * HardwareControllerAndInfo with its activation flag, spawned player and respawn state. Counts are
 * read straight from the slots, while ActiveHardwareController keeps a separate list in step with
 * the slots each time it is read. DesactivateHardware works with PlayerSpawner: it frees the
 * chosen character, plays the spawn effect, unspawns the slot's player and marks the slot
 * inactive. A slot stays null until something creates it, as PlayerSpawner.AddSpawnedPlayer does.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

public static class PlayerHardwareHandler
{
    /// <summary>
    /// The valid slot ids; PlayerSpawner checks ids against this list and walks it to unspawn
    /// everyone.
    /// </summary>
    public static List<int> possibleId = new List<int>() { 0, 1, 2, 3 };
    public static HardwareControllerAndInfo[] hardwareController = new HardwareControllerAndInfo[4];
    public static List<HardwareControllerAndInfo> activeHardwareController = new List<HardwareControllerAndInfo>();

    
    /// <summary>
    /// Each read adds activated slots that are missing from the list and drops slots that are
    /// inactive or empty, so entries follow the order of activation rather than slot order.
    /// </summary>
    public static List<HardwareControllerAndInfo> ActiveHardwareController
    {
        get
        {
            for (int i = 0; i < hardwareController.Length; i++)
            {
                if (hardwareController[i] != null && hardwareController[i].activated)
                {
                    if (!activeHardwareController.ContainsCustom(hardwareController[i]))
                    {
                        activeHardwareController.Add(hardwareController[i]);
                    }
                }
                else
                {
                    if (activeHardwareController.ContainsCustom(hardwareController[i]))
                    {
                        activeHardwareController.Remove(hardwareController[i]);
                    }
                }
            }
            return activeHardwareController;
        }
    }
    
    /// <summary>
    /// Counts from the slots directly and leaves activeHardwareController untouched.
    /// </summary>
    public static int ActiveHardwareCount
    {
        get
        {
            int count = 0;
            for (int i = 0; i < hardwareController.Length; i++)
            {
                if (hardwareController[i] != null && hardwareController[i].activated)
                {
                    count++;
                }
            }
            return count;
        }
    }


    public static int GetHardWarePlayerCount()
    {
        return ActiveHardwareCount;
    }

    /// <summary>
    /// Matches a slot's index against the controller's input id; returns null when the controller
    /// is null or no slot matches.
    /// </summary>
    public static HardwareControllerAndInfo GetHardWareFromPlayer(UserControllableSimple controller)
    {
        if (controller != null)
        {
            for (int i = 0; i < hardwareController.Length; i++)
            {
                if (hardwareController[i] != null && hardwareController[i].index == controller.PlayerInput.id)
                {
                    return hardwareController[i];
                }
            }
        }
        return null;
    }
    
    public static void UpdateHardwareWithSavedSkin()
    {
    }

    /// <summary>
    /// id must be 0 to 3, and its slot must already exist.
    /// </summary>
    public static bool IsHardwareControllerActive(int id)
    {
        return hardwareController[id].activated;
    }

    public static void DesactivateHardware(int id, bool force = false, bool checkAtLeastOneSpawn = false)
    {
        MagicDebug.DebugLogError("Disable :" + id);
        // A spawned player outside the "NormalMovement" state stops the whole call, including the
        // unchoose message.
        if (hardwareController[id].spawnedPlayer != null)
        {
            if (!hardwareController[id].spawnedPlayer.Statemachine.IsStateActive("NormalMovement"))
                return;
        }

        EventManager.SendMessage(id, EventMessageType.UNCHOOSE_CHARACTER, false);
        // Deactivation needs force, or more than one active slot plus, when checkAtLeastOneSpawn
        // is set, two slots with spawned players. For example, with two active slots, one spawned
        // player and the check on, only the unchoose message is sent.
        if (force || (ActiveHardwareCount > 1 && (!checkAtLeastOneSpawn || (checkAtLeastOneSpawn && PlayerSpawner.IsAtLeastTwoCharacterSpawn()))))
        {
            if (hardwareController[id].additiveLockedPlayer)
                hardwareController[id].additiveLockedPlayer = false;
            // -1 means no character was chosen through respawn, so the first choice is released
            // instead.
            int choosedIndex = hardwareController[id].respawnInfo.choosePlayerIndex;
            if (choosedIndex == -1)
                choosedIndex = hardwareController[id].firstChooseIndex;
            
            // Stopping the coroutine here means it no longer runs once the slot is deactivated.
            if (hardwareController[id].respawnInfo.firstSpawnRoutine != null)
            {
                SingletonMagic<CoroutineHandler>.singleton.StopCoroutine(hardwareController[id].respawnInfo.firstSpawnRoutine);
                hardwareController[id].respawnInfo.firstSpawnRoutine = null;
            }

            PlayerSpawner.ReleaseThisPlayer(choosedIndex);

            // The effect is placed before UnspawnPlayer, because EffectiveDestroyPlayer clears
            // spawnedPlayer.
            if (hardwareController[id].spawnedPlayer != null)
                PlayerSpawner.InstanciateSpawnFX((Vector2)(hardwareController[id].spawnedPlayer.movementHandler.GetPosition()), hardwareController[id].spawnedPlayer);

            PlayerSpawner.UnspawnPlayer(id);

            // ReleaseThisPlayer ignores -1, so this call does nothing when no respawn choice
            // exists.
            PlayerSpawner.ReleaseThisPlayer(hardwareController[id].respawnInfo.choosePlayerIndex);
            hardwareController[id].respawnInfo.firstSpawnRoutine = null;
            hardwareController[id].SetActive(false);

            EventManager.SendMessage(EventMessageType.CHARACTER_UNSPAWN);
        }
    }

    /// <summary>
    /// Per-slot state. The constructor allocates respawnInfo and perMapStatistics so neither starts
    /// null, activated changes only through SetActive, and a firstChooseIndex of -1 means no
    /// character has been chosen yet.
    /// </summary>
    public class HardwareControllerAndInfo
    {
        
        public int index;
        public PlayerSpawner.PlayerSubType playerSubTypeIndex;
        public int playerprefabIndex;
        public bool activated { get; private set; }
        public UserControllableSimple spawnedPlayer;
        public PlayerSpawner.RespawnInfo respawnInfo;
        public StatisticsManager.PerMapStatistics perMapStatistics;
        public int firstChooseIndex = -1;
        public bool additiveLockedPlayer;

        public bool isLocalClient = false;
        public string controllerNickname;
        public string onlineUserID;


        public HardwareControllerAndInfo()
        {
            respawnInfo = new PlayerSpawner.RespawnInfo();
            perMapStatistics = new StatisticsManager.PerMapStatistics();
        }
        public void SetActive(bool active)
        {
            bool prevActive = activated;
            activated = active;
        }
    }
}
