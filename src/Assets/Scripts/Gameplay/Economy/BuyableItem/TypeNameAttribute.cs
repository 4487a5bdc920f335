using UnityEngine;

// A string field holding the assembly qualified name of a type, chosen among the types in the inspector
public class TypeNameAttribute : PropertyAttribute
{
}
