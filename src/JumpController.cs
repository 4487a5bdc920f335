using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

    /// <summary>
    /// Base for jump logic. Subclasses own jump counts, input handling and applying forces.
    /// </summary>
    public abstract class JumpController : MagicBehavior
    {
        protected bool jumpReleasedSinceLastOne = true;

        public virtual bool IsJumping { get; set; }
        public virtual int AvailableJumps { get; set; }

        /// <summary>
        /// Only subclasses set these, as each jump is performed.
        /// </summary>
        public int CurrentJumpIndex { get; protected set; }
        public SimpleJump CurrentJump { get; protected set; }
        /// <summary>
        /// Upper bound that subclasses define; AvailableJumps is the remaining count.
        /// </summary>
        public abstract int MaxPossibleJumps { get; }

        public MagicTimer jumpDurationTimer { get; set; }

        public abstract void FixedUpdateCurrentJumpAndBehaviors();
        public abstract void ResetAvailableJumps();
        /// <summary>
        /// Execute the jump you just did
        /// </summary>
        /// <param name="jumpIndex">Jump index in all available jump</param>
        /// <param name="animIndex">index in the array of jumps anims</param>
        /// <param name="force">force on case of no avail jump</param>
        /// <param name="dontConsume">Dd we consume the jump</param>
        /// <returns></returns>
        public abstract bool PerformJump(int jumpIndex = 0, int animIndex = 0, bool force = false, bool dontConsume = false);

        public abstract int GetJumpIndex(JumpControllerData.JumpType type);

        public abstract bool HandleShouldJumpOrWallJump(WallCheckController wallCheckController, UturnHandler uturn, Magic.StateMachine.StateMachine stateM);
        public abstract bool HandleShouldSimpleJump(bool forceAvailableJump = false, bool resetAvailableJumpsOnInput = false);

        public abstract void OnNotGroundedAnymore();

        #region TypeDependentAbstract
        public abstract float GetCurrentMoveXSpeed();
        #endregion
        /// <summary>
        /// Nothing to link at this level; subclasses override when they need references.
        /// </summary>
        protected override void LinkAllDependencies()
        {
        }
    }
