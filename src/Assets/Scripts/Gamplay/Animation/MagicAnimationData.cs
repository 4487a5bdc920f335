/*
 * Empty asset base; players cast its entries to SpriteAnimationData or TransformAnimationData.
 */
using UnityEngine;

public class MagicAnimationData : ScriptableObject
{
}
