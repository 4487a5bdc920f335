/*
 * Serializable filter data that accepts a heal event only when all of its checks pass: the healed
 * controller, the healer, the heal amount, the heal percentage and the origin. IsEventValid joins
 * them with short-circuit AND, so the first failing check ends evaluation.
 */
using System;
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    [Serializable]
    public class ControllerHealGameRunEventFilterData : GameRunEventFilterData
    {

        protected override Type EventType => typeof(ControllerHealGameRunEvent);
        public CheckControllerParams controllerCheck = new();

        public FloatValueCheckList healValueCheck = new();
        public FloatValueCheckList healPercentageValueCheck = new();


        public CheckControllerParams healerGiverCheck = new();

        public CheckOriginAsStatus checkOriginIsStatus = new();
        public override bool IsEventValid(GameRunEvent evt)
        {
            // Any other event type is rejected before its fields are read.
            if (evt is not ControllerHealGameRunEvent hitEvent)
                return false;

            // controllerCheck matches the receiving controller and healerGiverCheck matches the
            // one who gave the heal.
            return controllerCheck.IsValid(hitEvent.receiverType, hitEvent.receiverTags)
                && healerGiverCheck.IsValid(hitEvent.giverType, hitEvent.giverTags)

                && healValueCheck.IsValid(hitEvent.healValue)
                && healPercentageValueCheck.IsValid(hitEvent.healPercentage)
                && checkOriginIsStatus.IsValid(hitEvent.source);
        }
    }
}
