/*
 * Tests zones that run updatable actions while a controller tagged "Player" is inside a 2D trigger
 * box. The constructor prepares the managers with audio, a camera, a "Zone" sound parameter that
 * starts at "Out", and a kinematic player at x = 20, far outside every zone. The tests move the
 * player in with `Enter` and out with `Leave`. They then check the sound parameter, a post-process
 * volume, an FMOD bus pause state or pooled effects. The helpers at the end build the zones and
 * the data assets they run.
 */
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using Xunit;

public class UpdatableActionTests : EngineTest
{
    private readonly ClassicPlayerCamera playerCamera;
    private readonly MagicCustomController player;

    public UpdatableActionTests()
    {
        Room.Managers().AddComponent<MagicAudio>();
        playerCamera = Room.Camera();
        // Declares the two values the tests switch between: "In" shows that a zone's updatables
        // have started and "Out" that they have ended.
        GameplaySoundParamsList.Instance.allCustomParams = new[]
        {
            new GameplaySoundParamsList.GameplaySoundParam { paramName = "Zone", possibleValues = new[] { "Out", "In" } }
        };
        GameplaySoundParamsManager.SetCustomParamValue("Zone", "Out");
        player = Room.Controller("Player", "Player");
        player.tag = "Player";
        player.gameObject.AddComponent<BoxCollider2D>();
        // The Rigidbody2D lets the trigger boxes report this collider. Kinematic keeps physics
        // from moving the player, so only `Enter` and `Leave` place it.
        player.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        player.transform.position = new Vector3(20f, 0f, 0f);
        player.gameObject.SetActive(true);
    }

    #region The job: a zone runs its updatables over time

    [Fact]
    public void AZoneRunsItsUpdatablesEveryFrameUntilItsDurationIsOver()
    {
        // The volume sits on the player camera and is its only additional volume, which is where
        // the post-process action is expected to apply its profile.
        Volume volume = PostProcessVolume();
        VolumeProfile profile = ScriptableObject.CreateInstance<VolumeProfile>();
        PostProcessUpdatableAction postProcess = Room.Data<PostProcessUpdatableAction>("PostProcess");
        postProcess.newProfile = profile;
        // A 2-unit box at the origin with a 1 s duration, running both the post-process change and
        // the sound parameter.
        TriggerUpdatableActionList zone = UpdatableZone(2f, postProcess, SoundParam());
        zone.duration = 1f;

        Enter();
        Assert.Equal("In", GameplaySoundParamsManager.GetCustomParamValue("Zone"));
        Assert.Same(profile, volume.profile);
        // Disabling the volume and then stepping once shows the action turns it back on every
        // frame, not just when it starts.
        volume.enabled = false;
        EngineLoop.Step();
        Assert.True(volume.enabled);

        // One more second passes the duration. The sound is back at "Out", the volume is off with
        // no profile, and the zone object is inactive.
        EngineLoop.Run(1f);
        Assert.Equal("Out", GameplaySoundParamsManager.GetCustomParamValue("Zone"));
        Assert.False(volume.enabled);
        Assert.Null(volume.profile);
        Assert.False(zone.gameObject.activeSelf);
    }

    [Fact]
    public void LeavingAZoneThatEndsOnExitEndsItsUpdatablesBeforeTheirDuration()
    {
        TriggerUpdatableActionList zone = UpdatableZone(2f, SoundParam());
        // No duration is set here, so only leaving the box can end the updatables.
        zone.triggerType = TriggerUpdatableActionList.TriggerType.OnTriggerEnterThenExit;

        Enter();
        Assert.Equal("In", GameplaySoundParamsManager.GetCustomParamValue("Zone"));
        Leave();

        Assert.Equal("Out", GameplaySoundParamsManager.GetCustomParamValue("Zone"));
        Assert.False(zone.gameObject.activeSelf);
    }

    #endregion

    #region The group's flag

    [Fact]
    public void AGroupStartsOnlyWhenItsCallersControllerHoldsItsFlag()
    {
        Flag open = Room.Flag("FLAG_OPEN");
        MagicCustomController door = Room.Controller("Door", "GPE");
        TriggerActionListAll zone = ZoneAll(door.gameObject, SoundParam());
        // The flag is checked on the door, the controller that holds the zone.
        zone.UpdatableGameAction.onlyDoableIfFlag = open;
        door.GetAllMagicBehaviours();
        door.gameObject.SetActive(true);

        // The door lacks the flag, so entering leaves the parameter at "Out". Leaving makes the
        // next `Enter` a fresh entry.
        Enter();
        Assert.Equal("Out", GameplaySoundParamsManager.GetCustomParamValue("Zone"));
        Leave();

        // With the flag added, the same entry now starts the group.
        door.AddFlag(open);
        Enter();
        Assert.Equal("In", GameplaySoundParamsManager.GetCustomParamValue("Zone"));
    }

    #endregion

    #region Sound buses and effects

    [Fact]
    public void AZonePausesItsBusWhileTheControllerIsInside()
    {
        PauseBusAction pause = Room.Data<PauseBusAction>("Pause");
        pause.busName = "bus:/MASTER/gameplay_sfx";
        ResumeBusAction resume = Room.Data<ResumeBusAction>("Resume");
        resume.busName = pause.busName;
        // This zone has no updatables. Pausing runs from its actions on entry and resuming from
        // its stop actions on exit.
        TriggerActionListAll zone = ZoneAll(new GameObject("Zone"));
        zone.actions.Add(pause);
        zone.stopActions = new GameAction[] { resume };

        Enter();
        Assert.True(Paused(pause.busName));
        Leave();
        Assert.False(Paused(pause.busName));
    }

    // A zone that spawns its effect on the object "FxPoint" every 0.2 s and releases them at its end
    private void SparksZone(MagicAsset fx)
    {
        SpawnFxAtRepetitionUpdatableAction repeated = Room.Data<SpawnFxAtRepetitionUpdatableAction>("Sparks");
        repeated.toSpawn = new List<MagicAsset> { fx };
        // A spawn every 0.2 s gives about five spawns in the tests' one second inside. The tests
        // only ask for three, which leaves slack for frame timing.
        repeated.delayBetweenSpawns = 0.2f;
        repeated.releaseAtEnd = true;
        repeated.spawnOnGameObject = true;
        // The tests create "FxPoint" before calling this helper and expect the effects at its
        // position.
        repeated.gameObjectName = "FxPoint";
        ZoneAll(new GameObject("Zone"), repeated);
    }

    [Fact]
    public void AZoneSpawnsItsEffectsWhileTheControllerIsInsideAndReleasesThemOnExit()
    {
        MagicAsset fx = FxAsset();
        GameObject point = new GameObject("FxPoint");
        point.transform.position = new Vector3(1f, 2f, 0f);
        SparksZone(fx);

        Enter();
        EngineLoop.Run(1f);
        // The array is taken before `Leave`, so the last check still reaches effects that have
        // been released and deactivated by then.
        PooledObject[] spawned = Object.FindObjectsOfType<PooledObject>();
        Assert.True(spawned.Length >= 3);
        Assert.All(spawned, s => Assert.Equal(point.transform.position, s.transform.position));
        Leave();
        Assert.All(spawned, s => Assert.False(s.gameObject.activeSelf));
    }

    // Its effects released at the first exit, the zone does not release again an effect the pool has handed out since
    [Fact]
    public void AZoneLeftAgainLeavesAnEffectTakenBackFromThePoolSinceItsLastExit()
    {
        MagicAsset fx = FxAsset();
        new GameObject("FxPoint").transform.position = new Vector3(1f, 2f, 0f);
        SparksZone(fx);

        Enter();
        EngineLoop.Run(1f);
        Leave();
        // An effect of the same asset is taken from the pool after the first exit. The second
        // `Enter` and `Leave` must leave it active.
        GameObject reused = PoolManager.Instantiate(fx).obj;
        Enter();
        Leave();
        Assert.True(reused.activeSelf);
    }

    [Fact]
    public void AControllersZoneKeepsItsLoopingEffectOnTheControllerUntilTheExit()
    {
        MagicCustomController trap = Room.Controller("Trap", "GPE");
        // The trap sits at (0, 1) and its 4-unit zone is a child at the same spot, so the box
        // spans y from -1 to 3 and covers the origin used by `Enter`.
        trap.transform.position = new Vector3(0f, 1f, 0f);
        SpawnFxLoopUpdatableAction loop = Room.Data<SpawnFxLoopUpdatableAction>("Smoke");
        loop.toSpawn = FxAsset();
        ZoneAll(trap.gameObject, loop);
        trap.GetAllMagicBehaviours();
        trap.gameObject.SetActive(true);

        Enter();
        PooledObject smoke = Object.FindObjectOfType<PooledObject>();
        // The looping effect is placed at the trap's position, not at the zone's entry point.
        Assert.Equal(trap.transform.position, smoke.transform.position);
        Leave();
        Assert.False(smoke.gameObject.activeSelf);
    }

    #endregion

    /// <summary>
    /// The origin lies inside every zone built here. The 0.1 s run gives physics frames to report
    /// the contact.
    /// </summary>
    private void Enter()
    {
        player.transform.position = Vector3.zero;
        EngineLoop.Run(0.1f);
    }

    private void Leave()
    {
        // Back at x = 20, outside every box, so the zone sees an exit.
        player.transform.position = new Vector3(20f, 0f, 0f);
        EngineLoop.Run(0.1f);
    }

    private static UpdatableChangeGameplaySoundParamAction SoundParam()
    {
        // Sets "In" while the action runs and "Out" at its end, matching the two values declared
        // in the constructor.
        UpdatableChangeGameplaySoundParamAction sound = Room.Data<UpdatableChangeGameplaySoundParamAction>("Zone");
        sound.paramToChange = "Zone";
        sound.ValueToSet = "In";
        sound.ValueToSetAtEnd = "Out";
        return sound;
    }

    /// <summary>
    /// The box is centred on a new object at the origin. A size of 2 gives half-extents of 1, so
    /// the origin is inside.
    /// </summary>
    private static TriggerUpdatableActionList UpdatableZone(float size, params UpdatableGameAction[] updatables)
    {
        GameObject zoneObject = new GameObject("Zone");
        BoxCollider2D box = zoneObject.AddComponent<BoxCollider2D>();
        box.size = new Vector2(size, size);
        box.isTrigger = true;
        TriggerUpdatableActionList zone = zoneObject.AddComponent<TriggerUpdatableActionList>();
        zone.tagToReact = new List<string> { "Player" };
        // Replaces the zone's updatable list with exactly the given ones.
        zone.actions.updatableGameAction = new List<UpdatableGameAction>(updatables);
        return zone;
    }

    // A zone entered then left by a player controller, on its own or on a controller
    private static TriggerActionListAll ZoneAll(GameObject holder, params UpdatableGameAction[] updatables)
    {
        GameObject zoneObject = new GameObject("Zone");
        // Passing `false` keeps the zero local position, so the zone lands on the holder's
        // position.
        zoneObject.transform.SetParent(holder.transform, false);
        BoxCollider2D box = zoneObject.AddComponent<BoxCollider2D>();
        box.size = new Vector2(4f, 4f);
        box.isTrigger = true;
        TriggerActionListAll zone = zoneObject.AddComponent<TriggerActionListAll>();
        zone.triggerType = TriggerActionList.TriggerType.OnTriggerEnter;
        zone.triggerTypeExit = TriggerActionList.TriggerType.OnTriggerExit;
        zone.tagToReact = new List<string> { "Player" };
        // Appends to whatever list the zone already holds instead of replacing it.
        zone.UpdatableGameAction.updatableGameAction.AddRange(updatables);
        return zone;
    }

    private Volume PostProcessVolume()
    {
        Volume volume = playerCamera.gameObject.AddComponent<Volume>();
        // Replaces the camera's additional volumes with just this one.
        playerCamera.additionalVolumes = new[] { new ClassicPlayerCamera.VolumeAndData { volume = volume } };
        return volume;
    }

    private static MagicAsset FxAsset()
    {
        GameObject prefab = new GameObject("Fx");
        prefab.AddComponent<PooledObject>();
        // The prefab is registered under the key "fx-guid", and the returned `MagicAsset` refers
        // to it through that key.
        Addressables.Register("fx-guid", Room.Prefab(prefab));
        return new MagicAsset("fx-guid");
    }

    // A bus is paused in FMOD
    private static bool Paused(string bus)
    {
        // `getPaused` writes the bus state to `paused`; the call's own return value is not used.
        FMODUnity.RuntimeManager.GetBus(bus).getPaused(out bool paused);
        return paused;
    }
}
