/*
 * Serializable entry describing one FX: name, path, preload flag and prewarm count.
 */
using System;

[Serializable]
public class FxGameObject
{
	public string Name;

	public string path;

	public bool alwaysLoaded;

	public int prewarmNumber = 1;
}
