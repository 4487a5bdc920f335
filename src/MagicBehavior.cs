/*
 * Base for components attached to a MagicCustomController. Init finds the controller among the
 * parents, then lets the subclass link its own dependencies. Unity's Reset callback runs the same
 * setup when the component is added or reset in the editor.
 */
using Magic.Sirenix.OdinInspector;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

    [DisableInPrefabAssets]
    [HideReferenceObjectPicker]
    [System.Serializable]
    public abstract class MagicBehavior : MonoBehaviour
    {
        [ReadOnly]
        public MagicCustomController controller;

        [Button]
        public void Init()
        {
            if (controller == null)
            {
                controller = transform.GetComponentInParent<MagicCustomController>();
            }

            if (controller == null)
            {
                LinkToController();
            }
            LinkAllDependencies();
        }

        protected abstract void LinkAllDependencies();

        public void Reset()
        {
            Init();
        }

        [Button]
        public void LinkToController()
        {
            MagicCustomController newController = transform.GetComponentInParent<MagicCustomController>();
            if (newController)
            {
                controller = newController;
                // Registers each behavior once, then asks the controller to refresh.
                if (!controller.allBehaviors.Contains(this))
                {
                    controller.allBehaviors.Add(this);
                }
                controller.UpdateAllOnEvt();
            }
        }
    }
