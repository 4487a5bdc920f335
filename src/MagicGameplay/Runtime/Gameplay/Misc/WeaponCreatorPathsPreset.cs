/*
 * Asset holding four folder path strings, referenced by WeaponCreator through weaponPathsPreset.
 */
using UnityEngine;

public class WeaponCreatorPathsPreset : ScriptableObject
{
	public string flagsPath;
	public string ASGPath;
	public string additionnalDataPath;
	public string atksPath;
}
