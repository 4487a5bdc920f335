/*
 * Tuning asset for GenericGravityHandler: gravity strength, ramp time and curve, and a direction
 * override used when non-zero.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

    public class GravityHandlerData : GameData
    {
        public float timeToFullGravity;
        public Vector2 overrideGravityDirection;
        public bool useTimeToFullGravityCurve;
        public AnimationCurve gravityCurve;
        public float customGravity = 9.8f;
    }
