/*
 * Keeps a static registry of enabled instances, added in OnEnable and removed in OnDisable. Find
 * returns the first enabled object whose specialObjectName equals the given name, or null.
 */
using System.Collections.Generic;
using UnityEngine;

public class RegisterSpecialObject : MonoBehaviour
{
    public string specialObjectName;

    public static List<RegisterSpecialObject> allObjects = new List<RegisterSpecialObject>();

    public void OnEnable()
    {
        allObjects.Add(this);
    }

    public void OnDisable()
    {
        allObjects.Remove(this);
    }

    public static RegisterSpecialObject Find(string name)
    {
        for (int i = 0; i < allObjects.Count; i++)
        {
            if (allObjects[i].specialObjectName == name)
            {
                return allObjects[i];
            }
        }
        
        return null;
    }

}
