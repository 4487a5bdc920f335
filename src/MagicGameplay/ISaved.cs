// A manager whose state goes into the save
public interface ISaved
{
    void FillDataToSave();
    void ApplyLoadedData();
}

// Saved data told before it is saved and after it is loaded
public interface ISaveCallbackReceiver
{
    void OnBeforeSave();
    void OnAfterLoad();
}
