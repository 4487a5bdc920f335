using System;

namespace Magic.RoomEditor.Core
{
    // The data of one save slot; the game's slot data fills it from the managers and gives it back to them
    [Serializable]
    public class BasicRoomEditorSlotData : ISaveCallbackReceiver
    {
        // True while this slot is the one being saved (set by the slots holder)
        public bool IsCurrentSlotSave { get; set; }

        public virtual void ApplyDatas()
        {
        }

        public virtual void FillDatas()
        {
        }

        public virtual void OnAfterLoad()
        {
        }

        public virtual void OnBeforeSave()
        {
        }
    }
}
