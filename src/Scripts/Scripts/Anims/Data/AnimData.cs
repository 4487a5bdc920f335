/*
 * Empty asset type that Unity stores in binary form.
 */
using UnityEngine;

[PreferBinarySerialization]
public class AnimData : ScriptableObject
{
}
