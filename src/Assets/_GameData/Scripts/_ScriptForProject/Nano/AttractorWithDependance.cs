/*
 * A behavior with no dependencies to link and no logic of its own.
 */
using Magic.NanoSystem;

public class AttractorWithDependance : MagicBehavior
{
    protected override void LinkAllDependencies()
    {
        
    }
}
