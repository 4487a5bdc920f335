/*
 * Quest contract that becomes fulfilled when a time action registered with GameRunManager fires.
 * OnEnable registers OnDesiredTime with the data's time and behaviour. The callback marks the
 * contract fulfilled, notifies end listeners and drops its handle, and OnDisable unregisters any
 * handle it still holds. The fulfilled flag is serialized and carried over by Copy; the handle is
 * neither.
 */
using System;
using Magic.Gameplay.GameRunEvents;
using UnityEngine;

namespace Magic.Gameplay.Quests
{
    [Serializable]
    public class TimerGenericQuestContract : GenericQuestContract
    {
        [SerializeField]
        private bool isFullfilled = false;

        /// <summary>
        /// Runtime-only handle to the registered action; null before the first OnEnable and once
        /// the action has fired.
        /// </summary>
        [NonSerialized]
        private GameRunManager.TimeAction timeAction = null;

        /// <summary>
        /// Null when the base data is of another type, since an as-cast returns null.
        /// </summary>
        public new TimerGenericQuestContractData Data => base.Data as TimerGenericQuestContractData;
        public override bool IsFullfilled => isFullfilled;

        public TimerGenericQuestContract(GenericQuestContractData data) : base(data)
        { }

        public override GenericQuestContract Copy()
        {
            return new TimerGenericQuestContract(Data)
            {
                isFullfilled = this.IsFullfilled
            };
        }

        public override void OnEnable()
        {
            base.OnEnable();
            timeAction = GameRunManager.singleton.RegisterTimeAction(OnDesiredTime, Data.time, Data.timeBehavior);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            if (timeAction != null)
            {
                GameRunManager.singleton.UnregisterTimeAction(timeAction);
            }
        }

        private void OnDesiredTime(float time)
        {
            // The flag is set before dispatch, so listeners reading IsFullfilled already see true.
            isFullfilled = true;
            TryDispatchEndListeners();
            timeAction = null;
        }
    }

    public class TimerGenericQuestContractData : GenericQuestContractData
    {
        public GameRunManager.TimeAction.EBehavior timeBehavior = default;
        public float time = 5f;

        public override GenericQuestContract CreateInstance()
        {
            return new TimerGenericQuestContract(this);
        }
    }
}
