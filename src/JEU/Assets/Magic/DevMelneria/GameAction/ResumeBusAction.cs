/*
 * Game action that resumes the FMOD bus named in busName.
 */
using UnityEngine;

public class ResumeBusAction : GameAction
{
    public string busName;
    public override void Action(MonoBehaviour actionCaller)
    {
        MagicAudio.ResumeBus(busName);
    }
}
