/*
 * Singleton asset listing all dialog data assets.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

public class DialogDataList : SingletonSerializedScriptableObject<DialogDataList>
{
   public List<DialogData> all = new List<DialogData>();
}
