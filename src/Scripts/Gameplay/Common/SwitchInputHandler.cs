/*
 * Holds a controller reference, a shake flag and timer, and a 0.25-second constant.
 */
using Rewired;
using UnityEngine;

public class SwitchInputHandler : MonoBehaviour
{
    public UserControllable controller;
    private bool switchShake;
    float nextSwitchShake;
    const float SWITCH_SHAKE_EVERY = 0.25f;
}
