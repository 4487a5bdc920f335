/*
 * Registers this behavior with AttractorAndRepulsiveManager in Start and each time the behavior is
 * re-enabled, and unregisters it when disabled. It carries a repulsive setting and a grid position
 * that only code in the same assembly can set.
 */
using UnityEngine;

namespace Magic.NanoSystem
{
    public class RepulsiveBehavior : MagicBehavior, IOnEnable, IOnDisable
    {
        public GridManager.Repulsive repulsive;

        public Vector2Int CurrentGridPosition { get; internal set; }

        private void Start()
        {
            AttractorAndRepulsiveManager.Register(this);
        }

        public void OnDisableBehavior()
        {
            AttractorAndRepulsiveManager.UnRegister(this);
        }

        public void OnEnableBehavior()
        {
            AttractorAndRepulsiveManager.Register(this);
        }

        protected override void LinkAllDependencies() { }
    }
}
