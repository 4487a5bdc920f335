/*
 * Marks a spot that other code finds by targetName or category, and keeps it listed in
 * InGamePositionTargetManager while enabled. On enable, Register is handed to
 * MagicUtility.RunAfter with 0.1 instead of being called at once, and disable unregisters.
 */
using Magic.Helpers;
using UnityEngine;
using Magic.RoomEditor;

public class InGamePositionTarget : MonoBehaviour
{
    public string targetName;
    public string category;
    public RoomData MyRoom { get; set; }

    private void OnEnable()
    {
        // Without a manager there is no registration for this enable.
        if (InGamePositionTargetManager.singleton == false)
        {
            return;
        }

        MagicUtility.RunAfter(() =>
        {
            Register();
        }, 0.1f);
    }

    public void Register()
    {
        try
        {
            // The room is found from the root object's position, with the previous room passed
            // along. A null room is still registered, into the manager's list of targets without a
            // room.
            MyRoom = RoomHandler.GetRoomFromPosition(transform.root.position, MyRoom);


            if(MyRoom == null)
            {
                MagicDebug.DebugLogError("InGamePositionTarget in null room ! " + gameObject.name);
            }

            SingletonMagic<InGamePositionTargetManager>.singleton.RegisterTarget(this);
        }
        catch (System.Exception e)
        {
            // Errors are logged, not rethrown.
            MagicDebug.DebugLogError("Register InGamePositionTarget error :  ");
            MagicDebug.DebugLogException(e);

        }

    }

    public bool IsRegistered()
    {
       return SingletonMagic<InGamePositionTargetManager>.singleton.IsRegistered(this);
    }

    private void OnDisable()
    {
        if (InGamePositionTargetManager.singleton == null)
        {
            return;
        }
        InGamePositionTargetManager.singleton.UnRegisterTarget(this);

    }
}
