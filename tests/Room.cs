using System.Collections.Generic;
using UnityEngine;

// What a scene of the game holds around its controllers, built as its prefabs would be
public static class Room
{
    // The game's camera: the flags handler refreshes it. The tests do not film, so it does not update.
    public static ClassicPlayerCamera Camera()
    {
        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.SetActive(false);
        ClassicPlayerCamera playerCamera = cameraObject.AddComponent<ClassicPlayerCamera>();
        playerCamera.cameraComp = cameraObject.AddComponent<UnityEngine.Camera>();
        playerCamera.allData.DefaultData = ScriptableObject.CreateInstance<ClassicPlayerCameraData>();
        cameraObject.SetActive(true);
        playerCamera.enabled = false;
        return playerCamera;
    }

    // The game's gameplay settings asset, in Resources as the project ships it, loaded as the game's boot does
    public static MagicGameplayHandler GameplaySettings()
    {
        MagicGameplayHandler settings = Data<MagicGameplayHandler>("GameplayHandler");
        settings.debugRenderFlag = Flag("FLAG_RENDER_DEBUG");
        settings.placeHolderRenderFlag = Flag("FLAG_RENDER_PLACEHOLDER");
        settings.finalRenderFlag = Flag("FLAG_RENDER_FINAL");
        Resources.Register("GameplayHandler", settings);
        return (MagicGameplayHandler)GameplayHandler.Instance;
    }

    // The managers object of a scene: the game's managers that the scripts ask for
    public static GameObject Managers()
    {
        GameObject managers = new GameObject("Managers");
        managers.AddComponent<GlobalFlagsHandler>();
        managers.AddComponent<RegisterControllerHandler>();
        managers.AddComponent<DelayableManager>();
        managers.AddComponent<CoroutineHandler>();
        managers.AddComponent<TimeManager>();
        managers.AddComponent<GlobalDataModifierManager>();
        managers.AddComponent<LoadScheduler>();
        managers.AddComponent<SpecialRules>();
        return managers;
    }

    // A controller prefab: its behaviors gathered as the editor does, then the object activated
    public static MagicCustomController Controller(string name, string controllerType, params System.Type[] behaviors)
    {
        GameObject root = new GameObject(name);
        root.SetActive(false);
        MagicCustomController controller = root.AddComponent<MagicCustomController>();
        controller.controllerType = controllerType;
        foreach (System.Type behavior in behaviors)
        {
            GameObject child = new GameObject(behavior.Name);
            child.transform.SetParent(root.transform);
            child.AddComponent(behavior);
        }
        controller.GetAllMagicBehaviours();
        return controller;
    }

    // A prefab asset: active itself, but kept under an inactive holder so that it does not run in the scene
    public static GameObject Prefab(GameObject root)
    {
        if (!prefabs)
        {
            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
        }
        root.transform.SetParent(prefabs.transform);
        root.SetActive(true);
        return root;
    }

    private static GameObject prefabs;

    public static Flag Flag(string name)
    {
        Flag flag = ScriptableObject.CreateInstance<Flag>();
        flag.name = name;
        return flag;
    }

    public static T Data<T>(string name) where T : ScriptableObject
    {
        T data = ScriptableObject.CreateInstance<T>();
        data.name = name;
        return data;
    }

    public static List<Flag> Flags(params Flag[] flags)
    {
        return new List<Flag>(flags);
    }
}
