/*
 * Asset holding the list of named gameplay sound parameters, each with its ordered list of
 * possible string values.
 */
using UnityEngine;

public class GameplaySoundParamsList : SingletonScriptableObject<GameplaySoundParamsList>
{
    [Header("Custom variables")]
    public GameplaySoundParam[] allCustomParams;

    [System.Serializable]
    public class GameplaySoundParam
    {
        public string paramName;
        public string[] possibleValues;
    }

    /// <summary>
    /// Linear search returning the first entry with this exact name, or null when none matches.
    /// </summary>
    public GameplaySoundParam GetParam(string name)
    {
        for (int i = 0; i < allCustomParams.Length; i++)
        {
            if (allCustomParams[i].paramName == name)
                return allCustomParams[i];
        }
        return null;
    }
}
