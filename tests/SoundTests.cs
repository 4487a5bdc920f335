/*
 * Builds a room that runs MagicAudio and the gameplay sound parameter manager, then drives sound
 * actions, hit sounds and event filters through real controllers and checks the FMOD event
 * instances that result: how many are live, where they sit in 3D, their parameters and pause
 * state, and the values of global parameters. The constructor installs the parameter definitions
 * that all the expected values depend on, because a named value becomes its index in these lists.
 * Helpers build controllers with a surface emitter and fire on-apply-damage groups directly, and
 * static helpers read instance state back for the assertions.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using Xunit;

// The game's sound actions played through MagicAudio into FMOD, read back from what the FMOD stand-in keeps
public class SoundTests : EngineTest
{
    /// <summary>
    /// Kept from the constructor so tests can set the filter and player-life options on the manager
    /// that is actually running.
    /// </summary>
    private readonly GameplaySoundParamsManager soundParams;

    public SoundTests()
    {
        soundParams = Room.RunManagers(typeof(MagicAudio), typeof(GameplaySoundParamsManager)).GetComponent<GameplaySoundParamsManager>();
        // Values are matched to their position in these lists: Surface gives Flesh 0, Metal 1 and
        // Stone 2, and Weather gives Dry 0 and Rain 1, which is where the 0, 1 and 2 expected in
        // the assertions come from.
        GameplaySoundParamsList.Instance.allCustomParams = new[]
        {
            new GameplaySoundParamsList.GameplaySoundParam { paramName = "Surface", possibleValues = new[] { "Flesh", "Metal", "Stone" } },
            new GameplaySoundParamsList.GameplaySoundParam { paramName = "Weather", possibleValues = new[] { "Dry", "Rain" } }
        };
    }

    // A controller with the sound behaviors its prefab holds, its emitter sounding like the surface given
    static MagicCustomController Controller(string name, string type, string surface, float x)
    {
        MagicCustomController controller = Room.Controller(name, type, typeof(ControllerAudioEventHandler), typeof(SoundEmitter), typeof(ClassicFightComponent), typeof(DamageReceiver));
        controller.transform.position = new Vector3(x, 1f, 0f);
        // The search includes inactive objects, and the controller is only switched on at the end,
        // once its position and its emitter's surface are set.
        SoundEmitter emitter = controller.GetComponentInChildren<SoundEmitter>(true);
        emitter.emitterType = "Surface";
        emitter.emitter = surface;
        controller.gameObject.SetActive(true);
        return controller;
    }

    /// <summary>
    /// Returns the instances of the event path that are still live, so a stopped instance drops
    /// out, which the empty checks after the stop rely on.
    /// </summary>
    static EventInstance[] Instances(string evt)
    {
        return EventInstance.Live(evt);
    }

    static Vector3 Position(EventInstance instance)
    {
        // Reads the instance's 3D attributes back into a Unity vector so they can be compared with
        // transform positions.
        instance.get3DAttributes(out FMOD.ATTRIBUTES_3D attributes);
        return new Vector3(attributes.position.x, attributes.position.y, attributes.position.z);
    }

    static float Parameter(EventInstance instance, string name)
    {
        instance.getParameterByName(name, out float value);
        return value;
    }

    static float GlobalParameter(string name)
    {
        return MagicAudio.GetGlobalParameterValue(name);
    }

    static PlaySoundOnHit HitSound(string evt)
    {
        // With addParamOfAttackerReceiver on, the played event gets Attacker and Receiver
        // parameters from each side's emitter surface.
        PlaySoundOnHit hit = Room.Data<PlaySoundOnHit>("HitSound");
        hit.evtRefGuid = evt;
        hit.addParamOfAttackerReceiver = true;
        return hit;
    }

    // What a hit's fight collider does with its data's on-apply-damage group
    static void Hit(MagicCustomController attacker, MagicCustomController receiver, params GameAction[] actions)
    {
        OnApplyDamageActionGroup group = Room.Data<OnApplyDamageActionGroup>("OnApplyDamage");
        group.allActions = actions;
        // OnTouch is called directly with the receiver's DamageReceiver, the attacker's
        // FightComponent and default for the last argument, so no physics contact is needed.
        group.OnTouch(receiver.GetComponentInChildren<DamageReceiver>(true), attacker.GetComponentInChildren<FightComponent>(true), attacker, default);
    }

    [Fact]
    public void SoundActionsPlayOnTheControllerStopAndDriveFmodParameters()
    {
        MagicCustomController player = Controller("Player", "Player", "Flesh", 3f);
        ControllerAudioEventHandler audio = player.GetComponentInChildren<ControllerAudioEventHandler>();
        PlaySoundAction loop = Room.Data<PlaySoundAction>("Loop");
        loop.eventRefGuid = "event:/Player/Loop";
        // Kept stoppable and registered to the controller, so the loop follows the player, can be
        // paused through the handler and is stopped by a StopSoundAction that names the same event
        // path.
        loop.addToStoppableList = true;
        loop.registerToController = true;
        PlaySoundAction step = Room.Data<PlaySoundAction>("Step");
        step.eventRefGuid = "event:/Player/Step";
        // The step is spawned at the position but not attached, so it keeps x 3 after the player
        // moves to 5.
        step.onlySpawnAtPosNoAttach = true;
        StopSoundAction stop = Room.Data<StopSoundAction>("StopLoop");
        stop.evtRefGuid = loop.eventRefGuid;
        ChangeGameplaySoundParamAction rain = Room.Data<ChangeGameplaySoundParamAction>("Rain");
        rain.paramToChange = "Weather";
        rain.ValueToSet = "Rain";

        loop.Action(audio);
        step.Action(audio);
        rain.Action(audio);
        // The move comes after both plays: the attached loop then reports x 5 while the one-shot
        // stays at x 3.
        player.transform.position = new Vector3(5f, 1f, 0f);
        audio.SetPauseToControllerInstances(true);

        EventInstance playing = Assert.Single(Instances(loop.eventRefGuid));
        EventInstance oneShot = Assert.Single(Instances(step.eventRefGuid));
        Assert.Equal(new Vector3(5f, 1f, 0f), Position(playing));
        Assert.Equal(new Vector3(3f, 1f, 0f), Position(oneShot));
        playing.getPaused(out bool paused);
        Assert.True(paused);
        // Rain is index 1 in Weather's values.
        Assert.Equal(1f, GlobalParameter("Weather"));

        stop.Action(audio);
        // Only the loop is stopped by the action; the test stops the one-shot itself before
        // checking that both lists are empty.
        oneShot.stop(STOP_MODE.IMMEDIATE);
        Assert.Empty(Instances(loop.eventRefGuid));
        Assert.Empty(Instances(step.eventRefGuid));

        // The first player's life drives its parameter
        MagicCustomController hero = Room.Controller("Hero", "Player", typeof(UserControllableSimple), typeof(ClassicHealthManager));
        UserControllableSimple user = hero.GetComponentInChildren<UserControllableSimple>(true);
        user.allData.DefaultData = Room.Data<UserControllableData>("HeroUser");
        ClassicHealthManager health = hero.GetComponentInChildren<ClassicHealthManager>(true);
        // The user behaviour is linked to its health manager before the hero is switched on.
        user.healthManager = health;
        health.allData.DefaultData = Room.Data<GenericHealthManagerData>("HeroHealth");
        hero.gameObject.SetActive(true);
        soundParams.usePlayerLifeSoundVariable = true;
        // A quarter of max life in damage leaves three quarters, so after half a second of loop
        // time the parameter reads 0.75, checked to three decimals.
        health.ApplyDamage(health.CurrentMaxLife / 4f);
        EngineLoop.Run(0.5f);
        Assert.Equal(0.75f, GlobalParameter(soundParams.playerLifeVariablename), 3);

        // A hit on metal sounds as metal
        MagicCustomController enemy = Controller("Enemy", "Enemy", "Metal", 4f);
        // The player's Flesh gives Attacker 0 and the enemy's Metal gives Receiver 1, and the
        // sound sits at the enemy's x 4.
        Hit(player, enemy, HitSound("event:/Hit"));
        EventInstance hit = Assert.Single(Instances("event:/Hit"));
        Assert.Equal(0f, Parameter(hit, "Attacker"));
        Assert.Equal(1f, Parameter(hit, "Receiver"));
        Assert.Equal(new Vector3(4f, 1f, 0f), Position(hit));
    }

    #region Rules

    // Each side's emitter gives its parameter the index of its surface (an unknown surface the first); the sound sits on the side touched
    [Theory]
    [InlineData(false, "Stone", "Glass", 2f, 0f, 4f)]
    [InlineData(true, "Metal", "Stone", 1f, 2f, 3f)]
    public void AHitSoundTakesBothSidesSurfacesAndSitsOnTheSideTouched(bool touchAttacker, string attackerSurface, string receiverSurface, float attacker, float receiver, float x)
    {
        // First row: Stone gives Attacker 2, Glass is not in the list so Receiver is 0, and with
        // touchAttacker off the sound sits on the receiver at x 4. Second row: Metal 1 and Stone
        // 2, and touching the attacker puts the sound at x 3.
        PlaySoundOnHit sound = HitSound("event:/Hit/" + receiverSurface);
        sound.touchAttacker = touchAttacker;

        Hit(Controller("Player", "Player", attackerSurface, 3f), Controller("Enemy", "Enemy", receiverSurface, 4f), sound);

        EventInstance hit = Assert.Single(Instances(sound.evtRefGuid));
        Assert.Equal(attacker, Parameter(hit, "Attacker"));
        Assert.Equal(receiver, Parameter(hit, "Receiver"));
        Assert.Equal(x, Position(hit).x);
    }

    // The params manager's filters let an event play when one passes it, or with "and" when all do
    [Theory]
    [InlineData(GameplaySoundParamsManager.FilterType.or, "event:/Roar", "Player", true)]
    [InlineData(GameplaySoundParamsManager.FilterType.or, "event:/Step", "Player", false)]
    [InlineData(GameplaySoundParamsManager.FilterType.or, "event:/Step", "Enemy", true)]
    [InlineData(GameplaySoundParamsManager.FilterType.and, "event:/Roar", "Player", false)]
    [InlineData(GameplaySoundParamsManager.FilterType.and, "event:/Roar", "Enemy", true)]
    public void TheSoundFiltersChooseWhichEventsPlay(GameplaySoundParamsManager.FilterType filterType, string evt, string controllerType, bool plays)
    {
        soundParams.filterType = filterType;
        // With or, Roar passes the event filter and Step from an Enemy passes the controller type
        // filter, while Step from a Player passes neither. With and, Roar from a Player fails the
        // controller type filter, so only Roar from an Enemy plays.
        soundParams.audioEventFilltersAll = new[]
        {
            new AudioEventFilterAll { filterType = AudioEventFilterAll.FilterType.Event, evt = "event:/Roar" },
            new AudioEventFilterAll { filterType = AudioEventFilterAll.FilterType.ControllerType, controllerType = "Enemy" }
        };
        PlaySoundAction play = Room.Data<PlaySoundAction>("Play");
        play.eventRefGuid = evt;

        play.Action(Controller("Someone", controllerType, "Flesh", 0f).GetComponentInChildren<SoundEmitter>());

        // When the event is refused, the action's instance stays invalid.
        Assert.Equal(plays, play.instance.isValid());
    }

    #endregion
}
