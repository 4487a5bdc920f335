/*
 * Checks the controller registry and its neighbours. It covers type and tag queries on
 * RegisterControllerHandler, removal when a controller is disabled, and platforms carrying
 * controllers until a ground event. It also covers special objects found by name, depth taken from
 * a Z_CategoryList, and tag lists without duplicates. The constructor builds the scene's managers,
 * and Spawn activates each controller only after its tags and position are set.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RegistryTests : EngineTest
{
    public RegistryTests()
    {
        Room.Managers();
    }

    private static MagicCustomController Spawn(string name, string controllerType, Vector3 position, params string[] tags)
    {
        MagicCustomController controller = Room.Controller(name, controllerType);
        controller.controllerTags = new List<string>(tags);
        controller.transform.position = position;
        // Room.Controller leaves the root inactive, so activating it last means the controller is
        // registered with its final tags and position.
        controller.gameObject.SetActive(true);
        return controller;
    }

    [Fact]
    public void ControllersAreFoundByTypeAndTag()
    {
        Room.Camera();
        MagicCustomController bat = Spawn("Bat", "Enemy", Vector3.zero, "Flying");
        MagicCustomController boss = Spawn("Boss", "Enemy", new Vector3(5f, 0f, 0f), "Flying", "Boss");
        MagicCustomController slime = Spawn("Slime", "Enemy", new Vector3(1f, 0f, 0f));
        Spawn("Hero", "Player", Vector3.zero);

        RegisterControllerHandler handler = SingletonMagic<RegisterControllerHandler>.singleton;
        List<MagicCustomController> found = new List<MagicCustomController>();

        // The second list gives tags a controller must have and the third gives tags it must not
        // have. The method returns the count and fills found. Three enemies match, because Hero is
        // a Player.
        Assert.Equal(3, handler.GetAllControllerByTypeWithTag("Enemy", new List<string>(), new List<string>(), found));
        Assert.Equal(2, handler.GetAllControllerByTypeWithTag("Enemy", new List<string> { "Flying" }, new List<string>(), found));
        // Excluding Boss leaves only bat. If the count is not 1, the ternary yields null and the
        // assertion fails.
        Assert.Equal(new[] { bat }, handler.GetAllControllerByTypeWithTag("Enemy", new List<string> { "Flying" }, new List<string> { "Boss" }, found) == 1 ? found : null);
        // From x = 1.5, slime is 0.5 away, bat 1.5 and boss 3.5, which is outside radius 3, so
        // slime is the closest.
        Assert.Same(slime, handler.GetClosestControllerByTypeInRadius("Enemy", 3f, new Vector3(1.5f, 0f, 0f)));
        // Within radius 2 of the origin are bat (distance 0) and slime (distance 1), in the order
        // they were spawned. Boss, at distance 5, is left out.
        Assert.Equal(new[] { bat, slime }, handler.GetAllControllerByTypeInRadius("Enemy", 2f, Vector3.zero));
        // A type with no controllers gives null, not an empty list.
        Assert.Null(handler.GetAllControllerByType("Door"));
        // Boss was spawned with Flying then Boss, so tag order does not matter here.
        Assert.True(boss.ContainsTags(new List<string> { "Boss", "Flying" }));
    }

    [Fact]
    public void ADisabledControllerLeavesTheRegistry()
    {
        Room.Camera();
        MagicCustomController bat = Spawn("Bat", "Enemy", Vector3.zero);
        MagicCustomController slime = Spawn("Slime", "Enemy", Vector3.zero);
        RegisterControllerHandler handler = SingletonMagic<RegisterControllerHandler>.singleton;
        List<MagicCustomController> found = new List<MagicCustomController>();

        // Deactivating bat removes it from the registry, and reactivating it adds it back, as the
        // count of 2 confirms.
        bat.gameObject.SetActive(false);
        Assert.Equal(new[] { slime }, handler.GetAllControllerByTypeWithTag("Enemy", new List<string>(), new List<string>(), found) == 1 ? found : null);

        bat.gameObject.SetActive(true);
        Assert.Equal(2, handler.GetAllControllerByTypeWithTag("Enemy", new List<string>(), new List<string>(), found));
    }

    [Fact]
    public void APlatformCarriesTheControllersOnItUntilTheyLeaveTheGround()
    {
        Room.Camera();
        GameObject platform = new GameObject("Platform");
        platform.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        ApplySimilarForces forces = platform.AddComponent<ApplySimilarForces>();
        RegisterControllers register = platform.AddComponent<RegisterControllers>();
        MagicCustomController hero = Room.Controller("Hero", "Player", typeof(GroundControllerMovementClassic), typeof(ControllerAnimation));
        GroundControllerMovementClassic heroMove = hero.GetComponentInChildren<GroundControllerMovementClassic>(true);
        // Room.Controller does not link fields, so the animation and rigidbody are set by hand
        // before activation.
        heroMove.anim = hero.GetComponentInChildren<ControllerAnimation>(true);
        heroMove.rigidB2D = hero.gameObject.AddComponent<Rigidbody2D>();
        hero.gameObject.SetActive(true);
        EngineLoop.Step();
        GroundControllerMovementClassic move = hero.GetSpecificBehaviorOrNull<GroundControllerMovementClassic>();

        // Registering the hero on the platform adds its movement to the platform's
        // ApplySimilarForces.
        register.AddOnPlatform(move);
        Assert.True(forces.Contains(move));

        // A ground event with false, meaning the hero left the ground, takes it off the platform.
        Magic.Helpers.EventManager.SendMessage(move, GameEventList.ground, false);
        Assert.False(forces.Contains(move));
    }

    [Fact]
    public void SpecialObjectsAreFoundByNameWhileEnabled()
    {
        // The GameObject is active when the component is added, so Find sees it right away and
        // loses it once the object is deactivated.
        RegisterSpecialObject exit = new GameObject("Exit").AddComponent<RegisterSpecialObject>();
        exit.specialObjectName = "LevelExit";

        Assert.Same(exit, RegisterSpecialObject.Find("LevelExit"));
        exit.gameObject.SetActive(false);
        Assert.Null(RegisterSpecialObject.Find("LevelExit"));
    }

    [Fact]
    public void AControllerTakesTheDepthOfItsCategory()
    {
        Z_CategoryList categories = ScriptableObject.CreateInstance<Z_CategoryList>();
        categories.nameToZValue["Player"] = -2f;
        // The category list is registered before the hero is activated.
        Resources.Register("Z_CategoryList", categories);
        Room.Camera();

        MagicCustomController hero = Room.Controller("Hero", "None", typeof(Z_CategoryBehavior));
        hero.gameObject.SetActive(true);

        Assert.Equal(-2f, hero.transform.position.z);
    }

    [Fact]
    public void TagListsKeepEachTagOnce()
    {
        ControllerTags tags = ScriptableObject.CreateInstance<ControllerTags>();
        Resources.Register("ControllerTags", tags);

        ControllerTags.AddNewTag("Flying");
        // The second add of the same tag leaves the list unchanged.
        ControllerTags.AddNewTag("Flying");

        Assert.Equal(new[] { "Flying" }, tags.tagsList);
    }
}
