using System;
using System.Collections.Generic;
using System.Reflection;
using Magic.StateMachine;
using UnityEngine;
using Xunit;

// Enemies' decisions, targeting, roaming, detection, surprise and spawning, in a room with a floor and a player
public class EnemyAITests : EngineTest
{
    const int Ground = 8;

    public EnemyAITests()
    {
        EngineLoop.FrameTime = 0.02f;
        LayerMask.SetLayerName(Ground, "Ground");
        Room.GameplaySettings();
        Room.Managers();
        Room.Camera();
        GameObject floor = new GameObject("Floor") { layer = Ground };
        floor.AddComponent<BoxCollider2D>().size = new Vector2(60f, 1f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);
    }

    // A ground body as the game's prefabs hold it: movement, walls, u-turn, animation, health
    static GameObject Body(string name, string type, float x, params Type[] behaviors)
    {
        GameObject root = new GameObject(name);
        root.SetActive(false);
        root.transform.position = new Vector3(x, 0.1f, 0f);
        root.AddComponent<MagicCustomController>().controllerType = type;
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;
        BoxCollider2D physic = root.AddComponent<BoxCollider2D>();
        physic.size = new Vector2(0.8f, 1.6f);
        physic.offset = new Vector2(0f, 0.8f);
        GameObject feet = new GameObject("GroundCheck");
        feet.transform.SetParent(root.transform, false);
        CircleCollider2D feetCol = feet.AddComponent<CircleCollider2D>();
        feetCol.radius = 0.2f;
        feetCol.offset = new Vector2(0f, 0.1f);
        feetCol.isTrigger = true;
        GroundCheckData groundData = Room.Data<GroundCheckData>(name + "GroundCheck");
        groundData.groundLayer = 1 << Ground;
        feet.AddComponent<GroundCheck>().allData.DefaultData = groundData;
        root.AddComponent<ControllerAnimation>().Animator = root.AddComponent<Animator>();
        root.AddComponent<ClassicWallCheckController>();
        root.AddComponent<UturnHandler>().allData.DefaultData = Room.Data<UturnHandlerData>(name + "Uturn");
        GroundControllerMovementClassic move = root.AddComponent<GroundControllerMovementClassic>();
        move.rotationHandler = root.transform;
        move.physicColComps = new Collider2D[] { physic };
        ControllerMovementData moveData = Room.Data<ControllerMovementData>(name + "Move");
        moveData.maxSpeedX = moveData.maxSpeedY = 20f;
        moveData.speedXHandle.defaultValue = 3f;
        move.allData.DefaultData = moveData;
        move.allGroundData.DefaultData = Room.Data<GroundControllerMovementData>(name + "GroundMove");
        root.AddComponent<ClassicHealthManager>().allData.DefaultData = Room.Data<GenericHealthManagerData>(name + "Health");
        foreach (Type behavior in behaviors)
        {
            root.AddComponent(behavior);
        }
        return root;
    }

    // The references the prefab's inspector holds, then the object activated
    static MagicCustomController Activate(GameObject root)
    {
        Component[] all = root.GetComponentsInChildren<Component>(true);
        foreach (MagicBehavior behavior in root.GetComponentsInChildren<MagicBehavior>(true))
        {
            for (Type type = behavior.GetType(); type != typeof(MagicBehavior); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if ((typeof(MagicBehavior).IsAssignableFrom(field.FieldType) || field.FieldType == typeof(Animator) || field.FieldType == typeof(Rigidbody2D)) && field.GetValue(behavior) == null)
                    {
                        field.SetValue(behavior, Array.Find(all, c => field.FieldType.IsInstanceOfType(c)));
                    }
                }
            }
        }
        MagicCustomController controller = root.GetComponent<MagicCustomController>();
        controller.GetAllMagicBehaviours();
        root.SetActive(true);
        return controller;
    }

    static MagicCustomController Player(float x)
    {
        GameObject root = Body("Player", CustomControllerType.Player, x, typeof(UserControllableSimple));
        root.GetComponent<UserControllableSimple>().allData.DefaultData = Room.Data<UserControllableData>("User");
        return Activate(root);
    }

    static PlayerDetectorData Detection(float distance, float angle)
    {
        PlayerDetectorData data = Room.Data<PlayerDetectorData>("Detection");
        data.checkEvery = 0f;
        data.aggroDistance = data.looseDistance = distance;
        data.aggroAngle = data.looseAngle = angle;
        data.detectionType = PlayerDetectorData.DetectionType.OnlyAngle;
        return data;
    }

    // An enemy whose combat behavior roams, whose updater runs it once the detector sees a player
    static GameObject Enemy(float x, PlayerDetectorData detection, params Type[] behaviors)
    {
        List<Type> all = new List<Type> { typeof(StateMachine), typeof(PlayerDetectorBehavior), typeof(GroundRoamingHandler), typeof(CombatBehaviorHandler), typeof(CombatBehaviorUpdater) };
        all.AddRange(behaviors);
        GameObject root = Body("Enemy", CustomControllerType.Enemy, x, all.ToArray());
        root.GetComponent<PlayerDetectorBehavior>().allData.DefaultData = detection;
        GroundRoamingData roaming = Room.Data<GroundRoamingData>("Roaming");
        roaming.roamingType = GroundRoamingData.RoamingType.WallToWall;
        roaming.overrideDistance = 3f;
        roaming.minMaxTimeWaitBetweenMoves = Vector2.zero;
        root.GetComponent<GroundRoamingHandler>().allData.DefaultData = roaming;
        root.GetComponent<CombatBehaviorHandler>().allData.DefaultData = Room.Data<CombatBehaviorData>("Combat");
        root.GetComponent<UturnHandler>().allData.DefaultData.alwaysDirectFlip = true;
        StateMachine stateMachine = root.GetComponent<StateMachine>();
        stateMachine.allStates[0].stateMachine = stateMachine;
        return root;
    }

    [Fact]
    public void ADetectedPlayerSurprisesTheEnemyWhichThenRoams()
    {
        Player(4f);
        PlayerDetectorData detection = Detection(8f, 45f);
        detection.aggroDistanceIfBadAngle = 8f;
        GameObject root = Enemy(0f, detection, typeof(SurprisedHandler));
        SurprisedData surprised = Room.Data<SurprisedData>("Surprised");
        surprised.maxDuration = 0.3f;
        root.GetComponent<SurprisedHandler>().allData.DefaultData = surprised;
        MagicCustomController enemy = Activate(root);

        EngineLoop.Step();
        Assert.Equal(PlayerDetectorBehavior.State.AtLeastOne, enemy.GetComponent<PlayerDetectorBehavior>().CurrentState);
        Assert.False(enemy.GetComponent<SurprisedHandler>().IsSurpriseFinished());

        EngineLoop.Run(1f);
        Assert.True(Mathf.Abs(enemy.transform.position.x) > 1f);
        Assert.True(enemy.GetComponent<SurprisedHandler>().IsSurpriseFinished());
    }
}
