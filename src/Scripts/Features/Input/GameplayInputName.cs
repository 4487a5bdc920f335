/*
 * Lazily builds a name list and a matching value list of public constant ints. They come from
 * GameplayInputName and from every type assignable to it in the loaded assemblies. Base-class
 * constants are read first, and a later type with the same name overwrites the value rather than
 * adding a duplicate. allValues is filled only as a side effect of reading AllNames, so it stays
 * null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

#region Classes

public class GameplayInputNameAttribute : PropertyAttribute { }
public class GameplayInputName
{

}

public static class AllInputs
{
    private static List<string> allNames;
    public static List<string> AllNames
    {
        get
        {
            if (allNames == null)
            {
                FieldInfo[] infos = GetFieldInfos();
                allNames = new List<string>();
                allValues = new List<int>();
                for (int i = 0; i < infos.Length; i++)
                {
                    allNames.Add(infos[i].Name);
                    allValues.Add((int)infos[i].GetValue(null));
                }

                // Scans every type of every loaded assembly once. IsAssignableFrom is true for
                // GameplayInputName itself, so its constants are read again here.
                foreach (Type type in AppDomain.CurrentDomain.GetAssemblies()
                   .SelectMany(domainAssembly => domainAssembly.GetTypes())
                    .Select(assemblyType => new { assemblyType })
                    .Where(a => typeof(GameplayInputName).IsAssignableFrom(a.assemblyType))
                    .Select(a => a.assemblyType).ToArray())
                {
                    var fieldInfos = type.GetFields().Where(field => field.IsStatic && field.IsPublic && field.IsLiteral && field.FieldType == typeof(int)).ToArray();
                    if (fieldInfos != null && fieldInfos.Length > 0)
                    {
                        for (int j = 0; j < fieldInfos.Length; j++)
                        {
                            // INPUT_COUNT is skipped only in this loop, so one declared on the
                            // base class stays in the list from GetFieldInfos.
                            if (!fieldInfos[j].Name.Equals("INPUT_COUNT"))
                            {
                                // When several types define the same name, the type enumerated
                                // last sets the value. For example, Jump 2 on one type and Jump 5
                                // on a later one keep a single Jump with value 5.
                                int index = allNames.IndexOf(fieldInfos[j].Name);

                                if (index >= 0)
                                    allValues[index] = (int)fieldInfos[j].GetValue(null);
                                else
                                {
                                    allNames.Add(fieldInfos[j].Name);
                                    allValues.Add((int)fieldInfos[j].GetValue(null));
                                }
                            }
                        }
                    }
                }
            }
            return allNames;
        }
    }

    /// <summary>
    /// Indices line up with AllNames.
    /// </summary>
    public static List<int> allValues;
    public static FieldInfo[] GetFieldInfos()
    {
        // Selects const int fields; GetFields with no binding flags returns public members only.
        return typeof(GameplayInputName).GetFields().Where(field => field.IsStatic && field.IsLiteral && field.FieldType == typeof(int)).ToArray();
    }
}
#endregion
