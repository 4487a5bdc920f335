/*
 * Targeting setup for one flag: ordered find conditions and an optional best-target chooser.
 */
using System.Collections.Generic;
using UnityEngine;

public class TargetingHandlerData : GameData
{
    public List<TargetFindCondition> findConditions = new List<TargetFindCondition>();
    public TargetChooser bestTargetChooser;
}
