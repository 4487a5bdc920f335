using System;
using System.Collections.Generic;
using Magic.RoomEditor.Core;

// All the saved game: one data per save slot, and the slot being played
[Serializable]
public class MultiSlotSavedData : ISaveCallbackReceiver
{
    public int currentSlot;
    public List<BasicRoomEditorSlotData> slots = new List<BasicRoomEditorSlotData>();

    // The data of the slot being played, made when first asked for
    public T GetCurrentSlotData<T>() where T : BasicRoomEditorSlotData, new()
    {
        while (slots.Count <= currentSlot)
        {
            slots.Add(null);
        }
        if (slots[currentSlot] == null)
        {
            slots[currentSlot] = new T();
        }
        return slots[currentSlot] as T;
    }

    public void OnBeforeSave()
    {
        for (int i = 0; i < slots.Count; i++)
        {
            if (slots[i] != null)
            {
                slots[i].IsCurrentSlotSave = i == currentSlot;
                slots[i].OnBeforeSave();
            }
        }
    }

    public void OnAfterLoad()
    {
        for (int i = 0; i < slots.Count; i++)
        {
            slots[i]?.OnAfterLoad();
        }
    }
}
