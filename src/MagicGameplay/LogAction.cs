/*
 * Game action that, when run with logType set to error, passes its toLog text to
 * MagicDebug.DebugLogError.
 */
using Magic.Helpers;
using Sirenix.OdinInspector;
using UnityEngine;

public class LogAction : GameAction
{
    public enum LogType
    {
        log,
        warning,
        error
    }

    public string toLog;
    public LogType logType;

    public override void Action(MonoBehaviour actionCaller)
    {
        switch (logType)
        {
            case LogType.log:
            case LogType.warning:
                break;
            case LogType.error:
                MagicDebug.DebugLogError(toLog);
                break;
            default:
                break;
        }
    }
}
