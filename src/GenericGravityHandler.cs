/*
 * Applies gravity to a controller's movement on each fixed step. OnFixedUpdate calls
 * HandleGravity, which multiplies a factor from ground state and stacked modifiers by a strength
 * ramped over the time since gravity started. The product goes to the movement component along the
 * current direction. Modifiers come from a small pool and are handed back on removal. The ramp
 * restarts when the factor is zero or below, on enable, and on collisions seen by the trigger
 * listener. Strength, ramp and direction come from the flag-selected data asset.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using System;

    public class GenericGravityHandler : MagicBehavior, IOnFixedUpdate, IOnUpdate, IFlagable, IOnEnable, IOnDisable
    {
        [Required]
        public BaseControllerMovement move;
        public GroundCheck groundCheck;
        [Required]
        public TriggerListener resetWhenCollide;

        public GenericGravityFlagToData allData = new GenericGravityFlagToData();

        public virtual bool ShouldApplyGravity { get; set; } = true;
        /// <summary>
        /// A non-zero override direction in the current data takes precedence over the stored
        /// direction, which starts as down.
        /// </summary>
        public Vector2 GravityDirection { get => allData.CurrentData.overrideGravityDirection != Vector2.zero ? allData.CurrentData.overrideGravityDirection : gravityDirection; private set => gravityDirection = value; }
        private Vector2 gravityDirection = Vector2.down;
        /// <summary>
        /// Skips gravity for exactly one fixed step; OnFixedUpdate clears it afterwards.
        /// </summary>
        public virtual bool DisableGravityNextFrame { get; set; }

        public float CustomGravity
        {
            get
            {
                // When the reverse-gravity rule is active and this controller is in the reversed
                // set, the data strength is negated, so 9.8 becomes -9.8 and pulls the other way
                // along GravityDirection.
                if (ReverseGravitySpecialRule.reversedControllers.Contains(controller)
                    && SpecialRules.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule))
                {
                    return -1 * allData.CurrentData.customGravity;
                }
                else
                    return allData.CurrentData.customGravity;
            }
        }

        #region MagicBehavior
        protected override void LinkAllDependencies()
        {
            if (groundCheck == null)
            {
                groundCheck = controller.transform.GetComponentInChildren<GroundCheck>();
            }
            if (!move)
            {
                move = controller.transform.GetComponentInChildren<BaseControllerMovement>();
            }
        }

        public void OnEnable()
        {
            // Enabling restarts the ramp, drops every active modifier and falls back to the
            // default data, so state from a previous activation does not carry over.
            timeSinceGravity = 0;
            currentRatioMultipliers.Clear();
            allData.CurrentData = allData.DefaultData;
        }
        #endregion

        [Button]
        private void CreateNewData()
        {
            ScriptableCreator.CreateScriptable<GravityHandlerData>();
        }

        protected List<GravityModifier> currentRatioMultipliers = new List<GravityModifier>();
        private ClassPool<GravityModifier> availableRatioMultiplier = new ClassPool<GravityModifier>(2);

        /// <summary>
        /// Reuses a pooled instance. Callers keep the returned reference to remove exactly this
        /// modifier later, since several modifiers can share a ratio.
        /// </summary>
        public GravityModifier AddGravityModifier(float value)
        {
            GravityModifier availableMultip = availableRatioMultiplier.GetNextAvailable();
            availableMultip.ratio = value;
            currentRatioMultipliers.Add(availableMultip);
            return availableMultip;
        }

        public void RemoveGravityModifier(GravityModifier toRemove)
        {
            // Null and modifiers not in the active list are ignored, so removing the same modifier
            // twice does not return it to the pool twice.
            if (toRemove != null && currentRatioMultipliers.Contains(toRemove))
            {
                availableRatioMultiplier.PutBackAvailable(toRemove);
                currentRatioMultipliers.Remove(toRemove);
            }
        }

        public void RemoveGravityModifier(float toRemoveVal)
        {
            // Removes only the first active modifier whose ratio equals the value by exact float
            // equality.
            GravityModifier modifierWithVal = GetModifierWithVal(toRemoveVal);
            if (modifierWithVal != null)
            {
                availableRatioMultiplier.PutBackAvailable(modifierWithVal);
                currentRatioMultipliers.Remove(modifierWithVal);
            }
        }

        private GravityModifier GetModifierWithVal(float val)
        {
            for (int i = 0; i < currentRatioMultipliers.Count; i++)
            {
                if (currentRatioMultipliers[i].ratio == val)
                {
                    return currentRatioMultipliers[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Removes every modifier whose ratio is exactly zero, which are the ones that fully
        /// suspend gravity.
        /// </summary>
        public void RemoveAllNoGrav()
        {
            for (int i = 0; i < currentRatioMultipliers.Count; i++)
            {
                if (currentRatioMultipliers[i].ratio == 0)
                {
                    availableRatioMultiplier.PutBackAvailable(currentRatioMultipliers[i]);
                    currentRatioMultipliers.Remove(currentRatioMultipliers[i]);
                    // Steps the index back because Remove shifts the following entries down;
                    // without it the entry after a removed one would be skipped.
                    i--;
                }
            }
        }

        public virtual bool HandleGravity(float factor = 1)
        {
            bool grav = false;

            float gravRatio = GetGravityFactor();
            float currentGravity = CustomGravity;
            // A factor of zero or below counts as no gravity for the ramp, though ApplyGravity
            // still adds movement for a negative factor.
            grav = gravRatio > 0;

            currentGravity = HandleInertia(grav, currentGravity);

            ApplyGravity(gravRatio * factor, currentGravity);
            return grav;
        }

        protected virtual float HandleInertia(bool grav, float currentRatio)
        {
            if (!grav)
            {
                ResetGravityinertia();
            }
            else if (timeSinceGravity < allData.CurrentData.timeToFullGravity)//if not at max gravity
            {
                timeSinceGravity += Time.fixedDeltaTime;
            }

            // With a ramp time of 0.5 and 0.25 seconds elapsed, strength is halved in linear mode
            // or scaled by the curve sampled at 0.5. A ramp time of zero leaves strength unscaled.
            if (allData.CurrentData.timeToFullGravity > 0)//if there is acceleration to gravity
            {
                if (allData.CurrentData.useTimeToFullGravityCurve)
                {
                    currentRatio *= allData.CurrentData.gravityCurve.Evaluate(timeSinceGravity / allData.CurrentData.timeToFullGravity);
                }
                else
                {
                    currentRatio *= timeSinceGravity / allData.CurrentData.timeToFullGravity;
                }
            }

            return currentRatio;
        }

        public void ResetGravityinertia()
        {
            timeSinceGravity = 0;
        }
        protected float timeSinceGravity = 0;

        private void ApplyGravity(float gravityFactor, float gravityToApply)
        {
            // A zero factor adds no movement at all; otherwise the push is direction times
            // strength times factor.
            if (gravityFactor != 0)
            {
                move.AddMovement(GravityDirection * (gravityToApply * gravityFactor));
            }
        }

        /// <summary>
        /// renvoie la force de la gravité, 1 = normal / 0 = pas de gravité
        /// met aussi à 0 si statique
        /// </summary>
        public virtual float GetGravityFactor()
        {
            float gravityValue = 1;
            float distToGround = 99;
            bool isFalling = true;
            // isFalling is cleared when the vertical flip does not match the reverse state:
            // upright while reversed under the active rule, or scaled upside down while not
            // reversed. In that case the ground check is skipped.
            if (SpecialRules.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) &&
                ReverseGravitySpecialRule.reversedControllers.Contains(controller) && controller.transform.localScale.y > 0
                || (!SpecialRules.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ||
                !ReverseGravitySpecialRule.reversedControllers.Contains(controller)) && controller.transform.localScale.y < 0)
            {
                isFalling = false;
            }
            if (isFalling && groundCheck && groundCheck.IsGrounded)
            {
                GroundCheck.ColliderInfo col = groundCheck.GetBestCol();
                if (col != null)
                {
                    distToGround = col.distanceToController;
                    // Standing within 0.05 of the best ground collider zeroes the factor, unless a
                    // bumper is acting on the movement.
                    if (groundCheck.IsGrounded && distToGround <= 0.05f && !move.IsUnderBumperInfluence)
                    {
                        gravityValue *= 0;
                    }
                }
            }

            // Modifiers multiply, so 0.5 and 2 cancel out and any zero modifier suspends gravity.
            for (int i = 0; i < currentRatioMultipliers.Count; i++)
            {
                gravityValue *= currentRatioMultipliers[i].ratio;
            }
            // Scales by the fixed step relative to 0.02 seconds: at a 0.02 step this multiplies by
            // 1, at 0.01 by 0.5.
            gravityValue *= Time.fixedDeltaTime * 50;
            return gravityValue;
        }

        /// <summary>
        /// Same product of modifiers as GetGravityFactor but without ground or time-step scaling;
        /// it is 1 when there are none.
        /// </summary>
        public float GetTotalModifierRatio()
        {
            float currentRatio = 1;

            for (int i = 0; i < currentRatioMultipliers.Count; i++)
            {
                currentRatio *= currentRatioMultipliers[i].ratio;
            }
            return currentRatio;
        }

        public void OnFixedUpdate()
        {
            if (ShouldApplyGravity)
            {
                if (!DisableGravityNextFrame)
                {
                    HandleGravity(1);
                }
            }
            // Cleared even when ShouldApplyGravity is false, so the flag never outlives one fixed
            // step.
            if (DisableGravityNextFrame) { DisableGravityNextFrame = false; }
        }

        public void OnUpdate()
        {
        }

        public virtual void SetThisFlags(List<Flag> flags)
        {
            allData.RefreshCurrentDataFromFlags(flags);
        }

        #region optimizationRefsBehaviors
        public void OnEnableBehavior()
        {
            // Subscribed here and unsubscribed in OnDisableBehavior so that repeated enable cycles
            // do not stack handlers. Any collision reported by the listener restarts the ramp.
            if (resetWhenCollide) { resetWhenCollide.OnCollisionEnter += ResetGravityInertiaEvent; }
        }

        private void ResetGravityInertiaEvent(Collision2D obj)
        {
            ResetGravityinertia();
        }

        public void OnDisableBehavior()
        {
            if (resetWhenCollide) { resetWhenCollide.OnCollisionEnter -= ResetGravityInertiaEvent; }
        }
        #endregion


        /// <summary>
        /// Typed class stuff
        /// </summary>
        [Serializable]
        public class GravityModifier
        {
            public float ratio = 1;
        }

        [Serializable]
        public class GenericGravityCouple : FlagDataCouple<GravityHandlerData> { }

        [Serializable]
        public class GenericGravityFlagToData : FlagToDataList<GravityHandlerData, GenericGravityCouple> { }
    }
