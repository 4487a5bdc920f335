/*
 * Abstract data asset for a quest: it holds a hidden guid, a localization key and a numeric limit.
 * Each subclass builds its matching runtime contract through CreateInstance.
 */
using Magic.Helpers;
using UnityEngine;

namespace Magic.Gameplay.Quests
{
    public abstract class GenericQuestContractData : SerializedGameData, IDatabaseSaved
    {
        [HideInInspector]
        [SerializeField]
        private string guid;
        [SerializeField, I2Term]
        private string questLocKey;
        [SerializeField]
        private int limitNumber;
        public abstract GenericQuestContract CreateInstance();

        public string GetGuid()
        {
            return guid;
        }
        public string QuestLocKey => questLocKey;
        public int LimitNumber => limitNumber;
    }
}
