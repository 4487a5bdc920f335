/*
 * Settings for one status resistance: the resisted status, full immunity, the gauge gain per apply
 * (fixed or by times applied), gauge decay, the immunity window after apply, and the localization
 * terms for the floating text.
 */
using Magic.Helpers;
using UnityEngine;

public class StatusResistData : GameData
{
    public GenericStatusData resistedStatus;

    public bool isImmune;

    public bool percentageVariesWithTimesApplied;
    
    public ResistPerTimesApplied percentagePerTimesApplied;
    public float percentageGivenPerApply;
    public float naturalDecreaseRate; //Amount of % lost per second on the resist cap
    /// <summary>
    /// Seconds of immunity after the gauge fills; a negative value disables the window.
    /// </summary>
    public float immuneDelayAfterApply;
    
    [Space]
    [I2Term] public string resist_term = "Status/Status_Resist";
    [I2Term] public string immune_term = "Status/Status_Immune";
}
