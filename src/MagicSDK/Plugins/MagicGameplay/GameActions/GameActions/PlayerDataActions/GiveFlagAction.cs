/*
 * Adds the configured flag list to the controller it is applied to.
 */
using System.Collections.Generic;

public class GiveFlagAction : PlayerDataAction
{
    public List<Flag> flagsToAdd;

    public override void Apply(MagicCustomController controller)
    {
        controller.AddFlags(flagsToAdd);
    }
}
