/*
 * Per-flag surprise settings: a default animation and time limit, indexed alternatives, an FX
 * asset spawned above the character, and actions run when the surprise starts.
 */
using UnityEngine;
using System;
using Magic.Packages.MagicLoading.Runtime.Loading;

public class SurprisedData : GameData
{
	[Serializable]
	public class SurpriseParam
	{
		public string animationToPlay;

		public float maxDuration = 0.5f;
	}

    public MagicAsset toSpawn;
    public float yOffsetFxSpawn = 0.5f;

    public string animationToPlay;

	public float maxDuration = 0.5f;

	public SurpriseParam[] additionalSurpriseType;

	public GameAction[] toDoWhenEnteringSurprised;
}
