/*
 * A pool of sprites plus a curve that gives the delay before the next sprite change.
 */
using UnityEngine;

public class SpriteRamdomPickerData : ScriptableObject
{
   public Sprite[] SpriteToPick;

   public AnimationCurve nextSpriteChange;
}
