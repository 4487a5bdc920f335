/*
 * Each frame moves a target transform (this object's own by default) to a followed point plus an
 * offset, optionally copying the followed rotation. The followed point is either a transform's
 * position or a point on a movement controller, picked by followPositionType. If the followed
 * object becomes inactive in the hierarchy, Update hands this GameObject back to the pool. A
 * spawner can supply the target and a global offset through INeedTransform.
 * RegisterVisibilityChange subscribes to the controller's animation visibility event so child
 * effects are shown or hidden, and OnRelease or OnDestroy removes that subscription.
 */
using System.Collections;
using System.Collections.Generic;
using static CharacterFX;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

        /// <summary>
        /// Start and Update also run while editing, so the object is moved in the scene view too.
        /// </summary>
        [ExecuteInEditMode]
        public class FollowPosition : MonoBehaviour, INeedTransform, IPooled
        {
            public Transform followThis;              // The position that that object will follow
            public ControllerMovement controllerMovementToFollow;              
            public Transform moveThis;           // This object will move to match followThis's position. Will be this object if left empty
                                                 // Position the object can't move on (is locked)
            public FollowPositionEnum followPositionType = FollowPositionEnum.Transform;
            
            public bool isXLocked;
            public bool isYLocked;
            public bool isZLocked;

            //Second method : only get the relative position and keep it fixed
            public bool isFollowingInRelativePosition;
            /// <summary>
            /// Added to the followed point on each unlocked axis; replaced in Start when relative
            /// following is on.
            /// </summary>
            public Vector3 offset;               // Say you don't want the transform to be at the Exact same position as the followThis

            public Vector3 globalOffset;
            
            public bool followRotation;
            
            public bool destroyOnDisable;
            
            /// <summary>
            /// Guards against subscribing twice; it is true only while VisibilityChanged is
            /// attached to anim.
            /// </summary>
            private bool registerVisibilityChange;

            private ControllerAnimation anim;
            
            public void Start()
            {
                if (!moveThis)
                {
                    moveThis = transform;
                }

                if (isFollowingInRelativePosition)
                {
                    // This reads followThis, so it must already be assigned before Start when
                    // relative following is on.
                    offset = followThis.position - moveThis.position;
                }
            }
            
            // Update is called once per frame
            public void Update()
            {
                // A destroyed target also compares false here through Unity's object equality, so
                // nothing moves.
                if (!followThis) return;
                
                if (!followThis.gameObject.activeInHierarchy)
                {
                    // The whole GameObject goes back to the pool, and the return skips writing a
                    // position this frame.
                    PoolManager.Release(gameObject);
                    return;    
                }
                

                //The position the object must be in
                Vector3 fromPos = GetPositionToFollow();

                //The position of this object
                Vector3 newPos = new Vector3(
                    isXLocked ? moveThis.position.x : fromPos.x + offset.x,
                    isYLocked ? moveThis.position.y : fromPos.y + offset.y,
                    isZLocked ? moveThis.position.z : fromPos.z + offset.z
                );
                
                // The global offset is added after the lock checks, so it shifts all three axes.
                moveThis.position = globalOffset + newPos;

                if (followRotation)
                {
                    moveThis.rotation = followThis.rotation;
                }
            }

            void INeedTransform.SetNeededTransform(Transform t)
            {
                followThis = t;
            }

            /// <summary>
            /// The spawner's offset goes into globalOffset, leaving the per-axis offset untouched.
            /// </summary>
            void INeedTransform.SetOffset(Vector3 offset)
            {
                globalOffset = offset;
            }
            
            public IEnumerator OnPrePool()
            {
                yield break;
            }

            public void OnInstantiate()
            {
            }

            public void OnRelease()
            {
                if (registerVisibilityChange)
                {
                    // The flag is cleared so a reused pooled instance can subscribe again.
                    registerVisibilityChange = false;
                    if (anim != null)
                    {
                        anim.OnVisibilityChanged -= VisibilityChanged;
                    }
                }
            }

            public void OnDisable()
            {
                if (destroyOnDisable)
                {
                    // Only this component is destroyed, not the GameObject it sits on.
                    Destroy(this);
                }
            }

            public void OnDestroy()
            {
                if (anim != null)
                {
                    anim.OnVisibilityChanged -= VisibilityChanged;
                }
            }
            
            private Vector3 GetPositionToFollow()
            {
                switch (followPositionType)
                {
                    // Any value without its own case falls back to the followed transform's
                    // position. The controller cases need controllerMovementToFollow to be
                    // assigned.
                    default:
                    case FollowPositionEnum.Transform:
                    {
                        return followThis.position;
                    }
                    case FollowPositionEnum.ControllerBottom:
                    {
                        return controllerMovementToFollow.GetControllerBottom(false);
                    }
                    case FollowPositionEnum.ControllerCenter:
                    {
                        return controllerMovementToFollow.GetControllerCenter();
                    }
                    case FollowPositionEnum.ControllerTop:
                    {
                        return controllerMovementToFollow.GetControllerTop(true);
                    }
                }
            }
            
            private void VisibilityChanged(bool visible)
            {
                if (visible)
                {
                    EnableDisableFX(true);
                }
                else 
                {
                    EnableDisableFX(false);
                }
            }
            
            private void EnableDisableFX(bool visible)
            {
                // Only direct children are toggled, so this object and its Update keep running
                // while the effects are hidden.
                for (int i = 0; i < transform.childCount; i++)
                {
                    transform.GetChild(i).gameObject.SetActive(visible);
                }
            }

            public void RegisterVisibilityChange()
            {
                if (registerVisibilityChange) return;
                // If no animation behaviour is found, an error is logged and the flag stays false,
                // so a later call can try again.
                controllerMovementToFollow.controller.TryGetSpecificBehavior(out anim);
                if (anim != null)
                {
                    anim.OnVisibilityChanged += VisibilityChanged;
                    registerVisibilityChange = true;
                }
                else
                {
                    MagicDebug.DebugLogError("Error controller anim for follow Position VFX : " + gameObject);
                }
            }
        }
