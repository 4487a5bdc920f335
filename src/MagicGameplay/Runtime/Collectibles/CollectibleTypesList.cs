/*
 * Singleton scriptable-object asset holding the collectible types as plain strings.
 */
using System.Collections.Generic;

public class CollectibleTypesList : SingletonSerializedScriptableObject<CollectibleTypesList>
{
    public List<string> all = new List<string>();
}
