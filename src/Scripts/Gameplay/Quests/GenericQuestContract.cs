/*
 * Base for runtime quest contracts: each instance pairs a data asset with a progress counter, sits
 * in a static list while enabled, and notifies registered listeners on completion. Subclasses call
 * IncreaseQuestValue, which dispatches only while IsFullfilled is true. CompleteQuest forces the
 * counter to int.MaxValue and dispatches unconditionally. The data reference is not serialized, so
 * OnBeforeSave stores its savable ID in save_data and OnAfterLoad resolves it back; Data is null
 * after loading until OnAfterLoad has run.
 */
using Magic.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Gameplay.Quests
{

    [Serializable]
    public abstract class GenericQuestContract : ISaveCallbackReceiver
    {
        public delegate void OnQuestFinished(GenericQuestContract quest);

        [NonSerialized]
        private GenericQuestContractData data;

        [SerializeField]
        protected int currentQuestValue;

        [NonSerialized]
        private OnQuestFinished onQuestFinishedListeners;

        public abstract bool IsFullfilled { get; }

        public abstract GenericQuestContract Copy();
        public GenericQuestContractData Data => data;
        public int CurrentQuestValue => currentQuestValue;

        /// <summary>
        /// Holds contracts between OnEnable and OnDisable; a contract that was never enabled cannot
        /// be reached by CompleteAllQuestWithDataName.
        /// </summary>
        private static List<GenericQuestContract> allInstances = new List<GenericQuestContract>();

        public GenericQuestContract(GenericQuestContractData data)
        {
            this.data = data;
        }
        public virtual void OnEnable()
        {
            OnCreated();
        }
        public virtual void OnDisable()
        {
            OnDestroyed();
        }
        public virtual void Reset()
        {
            // Clears only the counter; data, listeners and list membership are unchanged.
            currentQuestValue = 0;
        }

        private void OnCreated()
        {
            allInstances.Add(this);
        }
        private void OnDestroyed()
        {
            allInstances.Remove(this);
        }

        public void RegisterOnFinishedListener(OnQuestFinished method, bool register)
        {
            MagicDelegate.RegisterDelegate(ref onQuestFinishedListeners, method, register);
        }

        public string GetCurrentDescription()
        {
            if (Data == null)
            {
                return "";
            }
            // The translated term is used as a format string where {0} receives the current value
            // and {1} the limit, so "{0}/{1}" gives "3/10".
            return string.Format(I2.Loc.LocalizationManager.GetTermTranslation(Data.QuestLocKey), CurrentQuestValue, Data.LimitNumber);
        }

        protected void IncreaseQuestValue(int increaseValue)
        {
            currentQuestValue += increaseValue;
            // Listeners fire on every increase made while the contract is fulfilled, not only on
            // the first crossing.
            TryDispatchEndListeners();
        }

        protected void TryDispatchEndListeners()
        {
            if (IsFullfilled)
            {
                DispatchEndListeners();
            }
        }

        private void DispatchEndListeners()
        {
            // A listener that throws is logged, and listeners later in the multicast chain are not
            // called for that dispatch.
            try
            {
                onQuestFinishedListeners?.Invoke(this);
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogError(e);
            }
        }


        [SerializeField]
        private string save_data = "";

        public void OnBeforeSave()
        {
            this.save_data = SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetSavableIDFromScriptable(typeof(GenericQuestContractData), data);
        }

        public void OnAfterLoad()
        {
            data = (GenericQuestContractData)SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetScriptableReferenceFromSavableID(typeof(GenericQuestContractData), save_data);
        }

        public static void CompleteAllQuestWithDataName(string dataName)
        {
            // Backward iteration keeps the loop valid if completing a quest removes it from
            // allInstances during dispatch.
            for (int i = allInstances.Count - 1; i >= 0; i--)
            {
                var quest = allInstances[i];
                if (quest != null && quest.data != null && quest.data.name == dataName)
                {
                    quest.CompleteQuest();
                }
            }
        }

        public void CompleteQuest()
        {
            // Listeners are called even when IsFullfilled would stay false, as it can for
            // check-based contracts.
            currentQuestValue = int.MaxValue;
            DispatchEndListeners();
        }
    }
}
