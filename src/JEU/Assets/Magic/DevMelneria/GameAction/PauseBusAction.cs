/*
 * Game action that pauses the FMOD bus named in busName.
 */
using UnityEngine;

public class PauseBusAction : GameAction
{
    public string busName;
    public override void Action(MonoBehaviour actionCaller)
    {
        MagicAudio.PauseBus(busName);
    }
}
