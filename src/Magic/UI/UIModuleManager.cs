/*
 * Resolves interface modules by name and shows or hides them. GetModule first checks its cache. It
 * then searches all UIModules in the scene, inactive ones included, and caches the first whose
 * ModuleName matches. Modules spawned through InstantiateUIModuleHandle are cached at once when
 * register is set, so later lookups skip the search.
 */
using System.Collections;
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

namespace Magic.UI
{
    // Finds the interface modules by name, shows and hides them, and spawns them from their assets
    public class UIModuleManager : SingletonNoEdit<UIModuleManager>
    {
        private readonly Dictionary<string, UIModule> modules = new Dictionary<string, UIModule>();

        // Spawns a module; a registered one is then found by its name
        public class InstantiateUIModuleHandle : IEnumerator
        {
            public UIModule InstantiatedModule { get; private set; }

            public InstantiateUIModuleHandle(MagicAsset asset, Transform parent, bool register = true)
            {
                // The pool call's result is read here in the constructor, so InstantiatedModule is
                // set as soon as the handle exists. It is null if nothing spawned or the object
                // has no UIModule.
                GameObject instance = PoolManager.Instantiate(asset, parent).Item1;
                InstantiatedModule = instance ? instance.GetComponent<UIModule>() : null;
                if (register && InstantiatedModule)
                {
                    // A module with the same name replaces the earlier one in the cache.
                    singleton.modules[InstantiatedModule.ModuleName] = InstantiatedModule;
                }
            }

            public object Current => null;

            public bool MoveNext()
            {
                // MoveNext returns false at once, so a coroutine that yields this handle resumes
                // without waiting.
                return false;
            }

            public void Reset()
            {
            }
        }

        public UIModule GetModule(string moduleName)
        {
            // A cached module whose object was destroyed fails Unity's null check. The scene is
            // then searched again and the entry replaced.
            if (modules.TryGetValue(moduleName, out UIModule module) && module)
            {
                return module;
            }
            foreach (UIModule found in FindObjectsOfType<UIModule>(true))
            {
                if (found.ModuleName == moduleName)
                {
                    modules[moduleName] = found;
                    return found;
                }
            }
            return null;
        }

        public void DisplayModule(string moduleName, bool instant)
        {
            UIModule module = GetModule(moduleName);
            if (module)
            {
                module.DisplayUI(instant);
            }
        }

        public void HideModule(string moduleName, bool instant)
        {
            UIModule module = GetModule(moduleName);
            if (module)
            {
                module.HideUI(instant);
            }
        }
    }
}
