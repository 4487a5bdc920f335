/*
 * Moves state machines to stateTag on a controller and on every MagicCustomController found under
 * it. The plain Action overload uses the caller's controller. The hit overloads use the attacker's
 * controller when applyOnCaller is true and the receiver's otherwise, and the direction overload
 * does nothing. When the target state or the active state is "Captured", State_Captured is
 * configured before the transition: whether it may be left, and optionally a named target position
 * looked up through InGamePositionTargetManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.StateMachine;
using Random = UnityEngine.Random;

[Serializable]
public class ChangeStateAction : OnHitAction
    {
        [StateName]
        public string stateTag;
        public bool applyOnCaller = true;

        public bool canExitCapturedState = true;

        public string capturedTargetPositionName;

        /// <summary>
        /// This list is reused to collect the controllers and is cleared at the start of each
        /// ChangeState.
        /// </summary>
        private List<MagicCustomController> additionnalControllers = new List<MagicCustomController>();

        public override void Action(MonoBehaviour actionCaller)
        {
            if(actionCaller is MagicBehavior)
            {
                MagicBehavior mb = actionCaller as MagicBehavior;
                ChangeState(mb.controller);
            }
        }

        public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D)
        {
            ChangeState(applyOnCaller ? atkCpt.controller : receiver.controller);
        }

        public override void Action(Vector2 direction)
        {
   
        }

        public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker,
            ContactPoint2D collision2D, Vector2 contactPoint)
        {
            ChangeState(applyOnCaller ? atkCpt.controller : receiver.controller);
        }
        
        private void ChangeState(MagicCustomController controller)
        {
            additionnalControllers.Clear();
            // GetComponentsInChildren includes the controller itself and skips inactive children.
            controller.GetComponentsInChildren<MagicCustomController>(additionnalControllers);
            for(int i = 0; i < additionnalControllers.Count; i++)
            {
                if(additionnalControllers[i].TryGetSpecificBehavior(out StateMachine stateMachine))
                {
                    // This also runs when the machine is already Captured, so a transition out of
                    // it sets ShouldStayCaptured first. For example, canExitCapturedState false
                    // sets ShouldStayCaptured to true.
                    if(stateTag == "Captured" || stateMachine.IsStateActive("Captured"))
                    {
                        if(stateMachine.GetState("Captured") is State_Captured capturedState)
                        {
                            capturedState.ShouldStayCaptured = !canExitCapturedState;
                            // The position is set only for a name that is not null, empty or
                            // whitespace.
                            if(!(string.IsNullOrEmpty(capturedTargetPositionName) || string.IsNullOrWhiteSpace(capturedTargetPositionName)))
                            {
                                additionnalControllers[i].TryGetSpecificBehavior(out RoomChangeDetector roomChangeDetector);
                                // Without a RoomChangeDetector the lookup gets false and a null
                                // room. With one, it is scoped to that detector's room.
                                capturedState.CapturedPosition = SingletonMagic<InGamePositionTargetManager>.singleton.GetTargetByName(capturedTargetPositionName, roomChangeDetector ? true : false, roomChangeDetector ? roomChangeDetector.myRoom : null);
                            }
                        }
                    }
                    // Every state machine found transitions, whether or not the Captured handling
                    // ran.
                    stateMachine.TransitionTo(stateTag);
                }
            }
        }
    }
