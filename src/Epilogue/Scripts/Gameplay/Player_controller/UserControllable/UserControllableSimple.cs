/*
 * Registers a controllable with PlayerSpawner whenever it is enabled, assigning a Rewired player
 * at registration, and removes it when it is disabled. Settings come from allData, whose current
 * entry SetThisFlags picks from the active flags; the id, prefab-type and control-mode getters
 * read that entry. Enable and disable can arrive both from Unity's OnEnable/OnDisable and from the
 * IOnEnable/IOnDisable callbacks, and the added flag makes each repeated call harmless.
 * Teleporting and cinematic freezing are forwarded to the movement handler.
 */
using I2.Loc;
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UserControllableSimple : UserControllable, IOnEnable, IOnDisable, IFlagable
{
    public FightComponent fight;
    public DamageReceiver damageReceiver;

    [Serializable]
    public class Couple : FlagDataCouple<UserControllableData>
    {
    }

    [Serializable]
    public class CustomFlagToData : FlagToDataList<UserControllableData, Couple>
    {
    }

    public CustomFlagToData allData = new CustomFlagToData();

    public int PlayerIdInputs { get; set; }

    public override bool CanPVPHitThisController(UserControllableSimple other)
    {
        return true;
    }

    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    public override int GetIdPlayerUI_ID()
    {
        return allData.CurrentData.uniquePlayerPrefabID;
    }

    public override PlayerPrefabType GetPlayerPrefabType()
    {
        // The id becomes a single bit: id 3 gives 2^3 = 8, so each prefab maps to its own flag
        // value.
        return (PlayerPrefabType)Mathf.Pow(2, allData.CurrentData.uniquePlayerPrefabID);
    }

    public override bool IsControlledByAI()
    {
        return !allData.CurrentData.reallyUsableByPlayer;
    }

    public override bool IsControlledByPlayer()
    {
        return allData.CurrentData.reallyUsableByPlayer;
    }

    public override bool IsControlledByPlayerButNotPlayer()
    {
        return false;
    }

    public override bool IsLocalPlayer()
    {
        return true;
    }

    /// <summary>
    /// Fake input id, will assign corrected input id in add player
    /// </summary>
    /// <param name="id"></param>
    public void UpdatePlayerInput(int id)
    {
        // Negative ids leave the input assignment unchanged.
        if (id >= 0)
        {
            if (allData.CurrentData.reallyUsableByPlayer)
            {
                // Clamped to a valid Rewired index; with three Rewired players, an id of 5 becomes
                // 2.
                id = Mathf.Min(id, ReInput.players.playerCount - 1);//-1 for fake player
                PlayerIdInputs = id;
                PlayerInput = ReInput.players.GetPlayer(PlayerIdInputs);
            }
            else
            {
                // -1 marks that no real input slot is used.
                PlayerIdInputs = -1;
                PlayerInput = ReInput.players.GetPlayer("FakePlayer");
            }
        }
    }

    public override bool IsOnSafePlace(bool cornerIsSafe = true, bool canBeOffGroundParam = false)
    {
        return true;
    }

    public virtual void OnDisableBehavior()
    {
        RemovePlayer();
    }

    public virtual void OnEnableBehavior()
    {
        AddPlayer();
    }

    private void OnEnable()
    {
        AddPlayer();
    }

    private void OnDisable()
    {
        RemovePlayer();
    }

    private void RemovePlayer()
    {
        if (added)
        {
            // Unregisters only if this instance registered itself, so a second disable call does
            // nothing.
            PlayerSpawner.RemovePlayer(this);
            added = false;
        }
    }

    private bool added;
    private void AddPlayer()
    {
        try
        {
            if (!added)
            {
                // Passing the count before adding gives the first registered player id 0, the
                // second id 1, and so on.
                UpdatePlayerInput(PlayerSpawner.SpawnedPlayers.Count);
                PlayerSpawner.AddSpawnedPlayer(this);
                // Set only after registration succeeds, so an exception leaves added false and the
                // next enable tries again.
                added = true;
            }
        }
        catch (Exception e)
        {
            Magic.Helpers.MagicDebug.DebugLogException(e);
        }
    }

    public override void ResetAllInput()
    {
        inputHandler.ResetAllInput();
    }

    public override UserControllableSimple SetWillNeverMoveBecauseOfCinematic(bool willMove)
    {
        // Inverted: passing true lets the movement move; the method then returns null.
        movementHandler.WillNeverMove = !willMove;
        return null;
    }

    public override void TeleportPlayerTo(UserControllableSimple other)
    {
        // Moves this controllable to the other's current position, not the other way round.
        movementHandler.TeleportTo(other.movementHandler.GetPosition());
    }

    public override void TeleportTo(Vector2 position)
    {
        movementHandler.TeleportTo(position);
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();

        if (fight == null)
        {
            // Unlike the base lookups, these search only under the controller.
            fight = controller.GetComponentInChildren<FightComponent>();
        }

        if (damageReceiver == null)
        {
            damageReceiver = controller.GetComponentInChildren<DamageReceiver>();
        }
    }
}
