/*
 * Tests a game run through its managers: collectibles paying for an item, run events reaching an
 * end-of-run challenge, the run timer, pause states, and a save written in one scene and applied
 * in the next. Each test starts from the constructor's reset of static state. It then builds the
 * run managers with Managers and, where a player is needed, activates one with SpawnPlayer. The
 * save tests list the challenge data in the scriptable save database before saving. They call
 * EngineLoop.Reset and then OnAfterLoad before fresh managers apply the loaded data.
 */
using System.Collections.Generic;
using DefaultNamespace.General;
using Magic.Gameplay.GameRun.Challenges;
using Magic.Gameplay.GameRunEvents;
using Rewired;
using UnityEngine;
using Xunit;

public class GameRunTests : EngineTest
{
    /// <summary>
    /// Player data, save slots, collectible types and input players are static and outlive a single
    /// test, so each test instance resets them first.
    /// </summary>
    public GameRunTests()
    {
        // A new game: no player data yet, an empty save, one coin type and one player in Rewired's Input Manager
        PlayerData.instance = null;
        SaveManager.GetAllSavedData().slots.Clear();
        CollectibleTypesList.Instance.all = new List<string> { "Coin" };
        ReInput.Clear();
        ReInput.AddPlayer("Player0");
    }

    // The managers of a game scene; the run's data as the inspector fills it: one challenge won by clearing a room
    static MagicGameRunManager Managers()
    {
        MagicGameRunManager run = Room.RunManagers(typeof(LevelManager));
        EventBasedEndOfGameRunChallengeData challenge = Room.Data<EventBasedEndOfGameRunChallengeData>("ClearOneRoom");
        // Listened events are named by the event type's full name, and the one entry here is
        // ClearRunGameRunEvent.
        challenge.listenedEvents.Add(new GameRunEventToListen { eventName = typeof(ClearRunGameRunEvent).FullName });
        run.endOfRunData.Challenges.Add(challenge);
        return run;
    }

    /// <summary>
    /// Gives the user and health behaviors their data before the player object is activated, so
    /// both start with it already assigned.
    /// </summary>
    static UserControllableSimple SpawnPlayer()
    {
        MagicCustomController player = Room.Controller("Player", "Player", typeof(UserControllableSimple), typeof(ClassicHealthManager));
        UserControllableSimple user = player.GetComponentInChildren<UserControllableSimple>(true);
        user.allData.DefaultData = Room.Data<UserControllableData>("PlayerUser");
        player.GetComponentInChildren<ClassicHealthManager>(true).allData.DefaultData = Room.Data<GenericHealthManagerData>("PlayerHealth");
        player.gameObject.SetActive(true);
        return user;
    }

    [Fact]
    public void ACollectibleIsCountedThenSpentOnAnItem()
    {
        Managers();
        UserControllableSimple user = SpawnPlayer();
        AddCollectibleGameAction found = Room.Data<AddCollectibleGameAction>("FiveCoins");
        found.value = 5;
        BuyableItem boots = Room.Data<BuyableItem>("Boots");
        boots.price.Add(new BuyableItem.ItemPrice());
        boots.price[0].costHandle.defaultValue = 3;

        // Five coins in and three spent on the boots leaves the 2 asserted below, and the second
        // purchase returns false with one pair in the inventory.
        found.Action(user);
        Assert.True(boots.BuyItem(user));
        Assert.False(boots.BuyItem(user));

        Assert.Equal(2, PlayerData.instance.GetCollectibleCount(0, 0));
        Assert.Equal(new[] { boots }, ((MagicPlayerData.MagicData)PlayerData.instance.GetPlayerData()).inventory);
    }

    [Fact]
    public void ARunHearsItsEventsAndCountsTimeOnlyWhileAPlayerIsSpawned()
    {
        MagicGameRunManager run = Managers();
        SendGameRunEventAction clear = Room.Data<SendGameRunEventAction>("SendClearRun");
        clear.eventValue = 1;
        clear.eventCreator = Room.Data<ClearRunGameRunEventCreator>("ClearRun");

        run.StartRun();
        // Half a second passes with the run started but no player spawned, and the timer stays at
        // 0.
        EngineLoop.Run(0.5f);
        Assert.Equal(0f, run.CurrentRunTimer);

        SpawnPlayer();
        EngineLoop.Run(0.5f);
        clear.Action(run);
        run.StopRun();

        // Only the 0.5 s after the player spawned are counted, compared to three decimal places.
        Assert.Equal(0.5f, run.CurrentRunTimer, 3);
        EventBasedEndOfGameRunChallenge challenge = (EventBasedEndOfGameRunChallenge)Assert.Single(run.EndOfRunChallenges);
        Assert.Equal(1, challenge.GetTotalEventReceived());
        Assert.Equal(15, challenge.TotalValue);
    }

    [Fact]
    public void APauseStopsTheRunUntilResumedAndLeavesAFinishedRunFinished()
    {
        MagicGameRunManager run = Managers();
        new GameObject("TimeManager").AddComponent<TimeManager>();
        new GameObject("PauseManager").AddComponent<PauseManager>();
        // One engine step lets the new time and pause managers go through a first frame before the
        // run starts.
        EngineLoop.Step();
        run.StartRun();

        PauseManager.PauseGame();
        Assert.Equal(GameRunManager.EGameRunState.PAUSED, run.CurrentState);
        PauseManager.ResumeGame();
        Assert.Equal(GameRunManager.EGameRunState.RUNNING, run.CurrentState);
        // After StopRun the state is FAILED, and a later pause and resume do not bring it back to
        // RUNNING.
        run.StopRun();
        PauseManager.PauseGame();
        PauseManager.ResumeGame();

        Assert.Equal(GameRunManager.EGameRunState.FAILED, run.CurrentState);
    }

    [Fact]
    public void TheRunsChallengesAreSavedThenFoundAgainInTheNextScene()
    {
        MagicGameRunManager run = Managers();
        EndOfGameRunChallengeData data = run.endOfRunData.Challenges[0];
        // The challenge data is listed in the static save database so the loaded challenge can
        // point back to this same asset, as Assert.Same checks, and it is removed again at the
        // end.
        ScriptableSaveDatabase.Instance.allSavedScriptables.Add(data);
        run.StartRun();
        run.SendGameRunEvent(new ClearRunGameRunEvent(1));
        run.IncreaseRunTime(42f);
        SaveManager.SaveNormalSave();

        // Between save and load, EngineLoop.Reset and OnAfterLoad run before fresh managers call
        // ApplyLoadedData, which restores the one event, the 42 s timer and the RUNNING state.
        EngineLoop.Reset();
        SaveManager.GetAllSavedData().OnAfterLoad();
        MagicGameRunManager loaded = Managers();
        loaded.ApplyLoadedData();

        EventBasedEndOfGameRunChallenge challenge = (EventBasedEndOfGameRunChallenge)Assert.Single(loaded.EndOfRunChallenges);
        Assert.Same(data, ((EndOfGameRunChallenge)challenge).Data);
        Assert.Equal(1, challenge.GetTotalEventReceived());
        Assert.Equal(42f, loaded.CurrentRunTimer);
        Assert.Equal(GameRunManager.EGameRunState.RUNNING, loaded.CurrentState);
        ScriptableSaveDatabase.Instance.allSavedScriptables.Remove(data);
    }

    [Fact]
    public void ALoadedChallengeCountsItsEventsApartFromTheSavedOne()
    {
        MagicGameRunManager run = Managers();
        EndOfGameRunChallengeData data = run.endOfRunData.Challenges[0];
        ScriptableSaveDatabase.Instance.allSavedScriptables.Add(data);
        run.StartRun();
        run.SendGameRunEvent(new ClearRunGameRunEvent(1));
        SaveManager.SaveNormalSave();

        EngineLoop.Reset();
        SaveManager.GetAllSavedData().OnAfterLoad();
        MagicGameRunManager loaded = Managers();
        loaded.ApplyLoadedData();
        // A second event after loading brings the loaded challenge to 2 while the challenge in the
        // current save slot stays at 1, so the run works on its own challenge object, not the
        // saved one.
        loaded.SendGameRunEvent(new ClearRunGameRunEvent(1));

        EventBasedEndOfGameRunChallenge challenge = (EventBasedEndOfGameRunChallenge)Assert.Single(loaded.EndOfRunChallenges);
        EventBasedEndOfGameRunChallenge saved = (EventBasedEndOfGameRunChallenge)Assert.Single((SaveManager.GetAllSavedData() as MultiSlotSavedData).GetCurrentSlotData<BasicGameplaySlotData>().endOfRunChallenges);
        Assert.Equal(2, challenge.GetTotalEventReceived());
        Assert.Equal(1, saved.GetTotalEventReceived());
        ScriptableSaveDatabase.Instance.allSavedScriptables.Remove(data);
    }
}
