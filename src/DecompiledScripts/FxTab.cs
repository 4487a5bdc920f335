/*
 * Named group of FX entries; FxList iterates these to build its lookup.
 */
using System;

[Serializable]
public class FxTab
{
	public string Name;

	public FxGameObject[] fxTab;
}
