/*
 * Accepts a ClearRunGameRunEvent by comparing its value with timeLimitInSeconds; any other event
 * type logs an error and fails. INFERIOR and SUPERIOR are inclusive here, unlike IntValueCheck.
 * With the default 600, a value of 600 passes all three modes, while 599 passes only INFERIOR.
 */
using System;
using Magic.Helpers;
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    public class ClearRunGameRunEventFilterData : GameRunEventFilterData
    {
        public enum ETimeCheck
        {
            INFERIOR,
            EQUALS,
            SUPERIOR,
        }
        
        public ETimeCheck timeCheck;
        public int timeLimitInSeconds = 600;

        protected override Type EventType => typeof(ClearRunGameRunEvent);

        public override bool IsEventValid(GameRunEvent evt)
        {
            ClearRunGameRunEvent clearRunGameRunEvent = evt as ClearRunGameRunEvent;
            if (clearRunGameRunEvent == null)
            {
                MagicDebug.DebugLogError("Can't call IsEventValid with a non InflictedDamage event !");
                return false;
            }

            switch (timeCheck)
            {
                case ETimeCheck.EQUALS:
                    return clearRunGameRunEvent.value == timeLimitInSeconds;
                case ETimeCheck.INFERIOR:
                    return clearRunGameRunEvent.value <= timeLimitInSeconds;
                case ETimeCheck.SUPERIOR:
                    return clearRunGameRunEvent.value >= timeLimitInSeconds;
                default:
                    return false;
            }
        }
    }
}
