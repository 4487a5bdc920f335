/*
 * Holds effects that expire after a set number of matching game run events. AddTemporaryEffect
 * stores the instance, finds the event type by searching loaded assemblies for eventName as a type
 * name, and registers OnEventCalled with GameRunManager. Each event that passes every filter
 * counts once. At the limit, RemoveTemporaryEffect drops the instance, unregisters it and, for
 * modifier effects, removes its data from GlobalDataModifierManager.
 */
using System;
using System.Collections.Generic;
using Magic.Gameplay.GameRunEvents;
using Magic.Helpers;

/// <summary>
/// This class is used to process the temporary effects. It contains the class used to store teh temporary effect as well as the function to add temporary effect (from classes like play model for example)
/// </summary>
public class TemporaryEffectManager : SingletonMagic<TemporaryEffectManager>
{
    /// <summary>
    /// modifier is the only type RemoveTemporaryEffect undoes.
    /// </summary>
    public enum EffectType
    {
        modifier
    }

    [Serializable]
    public class EffectInstance
    {
        public GameData data;
        public EffectType type;
        public string eventName;
        /// <summary>
        /// Counts only events that passed every filter.
        /// </summary>
        public int currentNbEventCalled;
        public int maxNbEventCalled;
        public Type eventType;

        public List<GameRunEventFilterData> eventFilters = new List<GameRunEventFilterData>();

        public EffectInstance(GameData gameData, string eventN, int nbMaxEvent, EffectType t,
            List<GameRunEventFilterData> gameRunEventFilterDatas)
        {
            data = gameData;
            eventName = eventN;
            currentNbEventCalled = 0;
            maxNbEventCalled = nbMaxEvent;
            type = t;
            // The caller's list is kept by reference.
            eventFilters = gameRunEventFilterDatas;
        }

        /// <summary>
        /// Any failing filter ignores the event, and an empty filter list counts every event. With
        /// maxNbEventCalled 3, removal happens on the third accepted event; with 0, on the first.
        /// </summary>
        public void OnEventCalled(GameRunEvent eventName)
        {
            for (int i = 0; i < eventFilters.Count; i++)
            {
                if (!eventFilters[i].IsEventValid(eventName))
                {
                    return;
                }
            }

            currentNbEventCalled++;
            if (currentNbEventCalled >= maxNbEventCalled)
            {
                SingletonMagic<TemporaryEffectManager>.singleton.RemoveTemporaryEffect(this);
            }
        }
    }

    public List<EffectInstance> temporaryEffects = new List<EffectInstance>();

    /// <summary>
    /// Add a temporary effect 
    /// </summary>
    /// <param name="dataToAdd"></param>
    /// <param name="eventName"></param>
    /// <param name="nbMaxEvent"></param>
    /// <param name="type"></param>
    public void AddTemporaryEffect(GameData dataToAdd, string eventName, int nbMaxEvent, EffectType type,
        List<GameRunEventFilterData> gameRunEventFilterDatas)
    {
        // The instance is stored before its event type is looked up.
        EffectInstance instanceToAdd = new EffectInstance(dataToAdd, eventName, nbMaxEvent, type, gameRunEventFilterDatas);
        temporaryEffects.Add(instanceToAdd);
        Type g = null;
        // Assembly.GetType returns null on no match, so the name must be the full type name; the
        // first assembly that matches wins.
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            g = assembly.GetType(eventName);
            if (g != null)
            {
                break;
            }
        }

        if (g == null)
        {
            MagicDebug.DebugLogError("Can't register on event " + eventName +
                                     " because it don't exist in any assembly. Contact a prog", null);
            return;
        }

        instanceToAdd.eventType = g;
        SingletonNoEdit<GameRunManager>.singleton.RegisterOnGameRunEvent(g, instanceToAdd.OnEventCalled, true);
    }

    public void RemoveTemporaryEffect(EffectInstance instance)
    {
        temporaryEffects.Remove(instance);
        // The same call with false undoes the registration made with true when adding.
        SingletonNoEdit<GameRunManager>.singleton.RegisterOnGameRunEvent(instance.eventType, instance.OnEventCalled,
            false);
        switch (instance.type)
        {
            case EffectType.modifier:
                // The as cast passes null when the data is not a GlobalDataModifier.
                SingletonMagic<GlobalDataModifierManager>.singleton.RemoveModifier(instance.data as GlobalDataModifier,
                    false);
                break;
        }
    }
}
