/*
 * Base jump tuning asset holding a handle for the maximum jump count, an abstract per-jump value
 * set, and the jump kinds that JumpController.GetJumpIndex maps to indices.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

    public abstract class JumpControllerData : GameData
    {
        public HandleInt maxPossibleJumps = new HandleInt(1, "maxPossibleJumps", typeof(JumpControllerData));

        [System.Serializable]
        public abstract class JumpValues : GameData
        {
            public JumpControllerData.JumpType type;
            [Space, MinValue(0f)]
            public float jumpMinimumDuration;
            [Space]
            public float jumpYForce;
            [Tooltip("The Y force applied to the controller will be multiplied by the curve depending on time. 0 is begening of jump, 1 is end")]
            public AnimationCurve jumpForceDuringTime;
            public bool useCurveForX;
            public float jumpXForce;
            public AnimationCurve jumpXForceDuringTime;
            [Space]
            public float durationRoofBeforeStop;
            [Space]
            public bool disableGravityDuringJump;

            /// <summary>
            /// Each derived value set starts with a 0.4 s minimum duration, forces of 100 on both
            /// axes, a 0.1 roof duration and gravity disabled during the jump.
            /// </summary>
            protected JumpValues() {
                jumpMinimumDuration = 0.4f;
                jumpYForce = 100f;
                jumpXForce = 100f;
                durationRoofBeforeStop = 0.1f;
                disableGravityDuringJump = true;
            }
        }

        public enum JumpType
        {
            Normal,
            Double,
            Special,
            WallJump
        }
    }
