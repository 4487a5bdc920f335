/*
 * Marker attribute placed on StatusUpgradeList.upgradesIds; it has no members.
 */
using System;

public class StatusUpgradesIdAttribute : Attribute
{
    
}
