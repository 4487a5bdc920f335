/*
 * Singleton scriptable-object asset holding the list of collectible sprites.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollectibleSpritesList : SingletonSerializedScriptableObject<CollectibleSpritesList>
{
    public List<Sprite> collectiblesSprites = new List<Sprite>();
}
