/*
 * Singleton asset mapping string names to float values, plus an empty PropertyAttribute marker
 * called Z_Category.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

public class Z_CategoryList : SingletonSerializedScriptableObject<Z_CategoryList>
{
	public Dictionary<string, float> nameToZValue = new Dictionary<string, float>();
}


public class Z_Category : PropertyAttribute
{
}
