/*
 * Abstract ground movement layer over BaseControllerMovement. It wires the ground check, one-way
 * collider and gravity components, adds a second flag-selected data set, and keeps a short history
 * of controller positions to report the average per-step displacement. Subclasses supply ground
 * distance, moving-platform and collider-radius behaviour.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using System;

    public abstract class GroundControllerMovement : BaseControllerMovement, IFlagable
    {
        public GroundControllerMovementFlagToData allGroundData = new GroundControllerMovementFlagToData();
        [Required] public OneWayColliderHandler oneWayColliderHandler;
        [Required] public GroundCheck groundCheck;
        [Required] public GenericGravityHandler gravity;
        public float LastAverageAngle { get; set; }
        public float LastAvrgDistanceToGround { get; set; }
        public UnityEngine.ColliderDistance2D LastHitToGround { get; set; }
        public bool ShouldAlignToGround { get; set; } = true;

        public bool isFallingOneWay { get; set; }
        public float overrideNextAirInertia { get; set; } = -1;

        protected Vector2 avrLastMove;
        /// <summary>
        /// Up to four positions are kept, giving at most three step differences to average.
        /// </summary>
        protected const int AVRG_POS_COUNT = 4;
        protected List<Vector2> lastPosList = new List<Vector2>();

        //--------------NEW GROUND MOVEMENT STUFF-------------
        public abstract float GetLastGroundDistanceToController();

        public abstract void SetGroundMovementAndVelocity(Vector2 mov, Vector2 vel);

        public abstract float GetMainPhysicColRadius();

        public abstract void StickOnMovingPlatform();
        public abstract void FallFromOnWayPlatform();

        //----------------MAGIC BEHAVIOR--------------------------
        protected override void LinkAllDependencies()
        {
            base.LinkAllDependencies();
            // Components are looked up from the transform root, so they are found anywhere in the
            // controller hierarchy, and only when unassigned.
            if (oneWayColliderHandler == null)
            {
                oneWayColliderHandler = transform.root.GetComponentInChildren<OneWayColliderHandler>();
            }
            if (groundCheck == null)
            {
                groundCheck = transform.root.GetComponentInChildren<GroundCheck>();
            }
            // Back-fills references on the found helpers so they point at this movement and its
            // controller; values already set are kept.
            if (oneWayColliderHandler && oneWayColliderHandler.controllerMovement == null)
            {
                oneWayColliderHandler.controllerMovement = this;
            }
            if (groundCheck)
            {
                if (groundCheck.controller == null)
                {
                    groundCheck.controller = controller;
                }
                if (groundCheck.controllerMovement == null)
                {
                    groundCheck.controllerMovement = this;
                }
                if (groundCheck.myCol == null)
                {
                    // The collider and JumpController are taken from the ground check's own
                    // object, not its children.
                    groundCheck.myCol = (groundCheck.transform.GetComponent<CircleCollider2D>());
                }
                if (groundCheck.jumpManager == null)
                {
                    groundCheck.jumpManager = (groundCheck.transform.GetComponent<JumpController>());
                }
            }
            if (gravity == null)
            {
                gravity = transform.root.GetComponentInChildren<GenericGravityHandler>();
            }
        }

        [Button]
        private void CreateNewData()
        {
            ScriptableCreator.CreateScriptable<GroundControllerMovementData>();
        }
        #region Data middleware
        public override void SetThisFlags(List<Flag> flags)
        {
            // Refreshes the base data first, then the ground data from the same flags.
            base.SetThisFlags(flags);
            allGroundData.RefreshCurrentDataFromFlags(flags);
        }
        #endregion

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            // Zeroed and rebuilt on each step so it reflects only the current position history.
            avrLastMove = Vector2.zero;

           
            lastPosList.Add((Vector2)controller.Transform.position);
            if (lastPosList.Count > AVRG_POS_COUNT)
            {
                lastPosList.RemoveAt(0);
            }
            for (int i = 1; i < lastPosList.Count; i++)
            {
                // Averaging consecutive differences equals (last - first) / (count - 1): x
                // positions 0, 1, 3, 6 give (1+2+3)/3 = 2 per step. With one stored position the
                // loop is skipped and the average stays zero.
                avrLastMove += (lastPosList[i] - lastPosList[i-1]) / (lastPosList.Count - 1);
            }
        }

        public override Vector2 GetAvrLastMove()
        {
            return avrLastMove;
        }

        public override void OnEnableBehavior()
        {
            base.OnEnableBehavior();
            // Seeding with the current position lets the first fixed step after enabling produce a
            // one-step difference, and keeps positions from before disabling out of the average.
            lastPosList.Clear();
            lastPosList.Add((Vector2)controller.Transform.position);
        }


        /// <summary>
        /// Typed class stuff
        /// </summary>
        [System.Serializable]
        public class GroundControllerMovementCouple : FlagDataCouple<GroundControllerMovementData> { }

        [System.Serializable]
        public class GroundControllerMovementFlagToData : FlagToDataList<GroundControllerMovementData, GroundControllerMovementCouple> { }
    }
