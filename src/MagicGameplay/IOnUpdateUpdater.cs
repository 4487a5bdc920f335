/*
 * Each frame, Unity's Update calls OnUpdate on every entry of the serialized array, in array
 * order.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

public class IOnUpdateUpdater : SerializedMonoBehaviour
{        
    public IOnUpdate[] allToUpdate;


    private void Update()
    {
        for (int i = 0; i < allToUpdate.Length; i++)
        {
            allToUpdate[i].OnUpdate();
        }
    }
}
