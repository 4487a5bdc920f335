using UnityEngine;

/// <summary>
/// Sets the buffer window length, counted in fixed-update steps.
/// </summary>
public class InputBufferData : GameData
{
    public int frameBuffer = 20;
}
