/*
 * Quest contract whose completion is computed from a list of CheckElement conditions stored in its
 * data asset and combined with AND or OR. The conditions are re-evaluated every time IsFullfilled
 * is read. The data class both creates these contracts and does the combining.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Magic.Gameplay.Quests
{
    [System.Serializable]
    public class CheckGenericQuestContract : GenericQuestContract
    {
        public CheckGenericQuestContractData Data => base.Data as CheckGenericQuestContractData;

        public CheckGenericQuestContract(GenericQuestContractData data) : base(data)
        {
        }

        /// <summary>
        /// Data is null when the base data is missing or is another subclass, and the contract then
        /// reports not fulfilled.
        /// </summary>
        public override bool IsFullfilled => Data && Data.IsFullfilled();

        public override GenericQuestContract Copy()
        {
            return new CheckGenericQuestContract(Data);
        }
    }

    public class CheckGenericQuestContractData : GenericQuestContractData
    {
        public ECheckType checkType;
        public List<CheckElement> toCheck = new List<CheckElement>();

        [Serializable]
        public enum ECheckType
        {
            AND, OR
        }

        public override GenericQuestContract CreateInstance()
        {
            return new CheckGenericQuestContract(this);
        }
        public bool IsFullfilled()
        {
            foreach (CheckElement check in toCheck)
            {
                bool value = check.IsFullfilled();
                if (value && checkType == ECheckType.OR)
                {
                    return true;
                }
                if (!value && checkType == ECheckType.AND)
                {
                    return false;
                }
            }
            // An empty list gives true for AND and false for OR. Otherwise AND stops at the first
            // failing check and OR at the first passing one.
            return checkType == ECheckType.AND ? true : false;
        }
    }
}
