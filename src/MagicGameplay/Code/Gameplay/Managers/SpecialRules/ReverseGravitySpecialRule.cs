/*
 * Special rule that owns one static list of MagicCustomController entries, shared by every
 * instance and by any code that reads the field.
 */
using System.Collections.Generic;

public class ReverseGravitySpecialRule : SpecialRules.SpecialRule
{
    public static List<MagicCustomController> reversedControllers = new List<MagicCustomController>();
    
    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {

    }

    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameter)
    {
   
    }

    public override void OnUpdate()
    {
    
    }
}
