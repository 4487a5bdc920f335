/*
 * Base class for UI behaviours; its LinkAllDependencies does nothing and is there for subclasses
 * to override.
 */
using UnityEngine;

public class GenericUIBehavior:MagicBehavior
{
    protected override void LinkAllDependencies()
    {
        
    }
}
