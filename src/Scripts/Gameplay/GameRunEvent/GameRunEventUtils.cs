/*
 * Helpers shared by event filters and listeners: one combines a filter list into a single verdict,
 * the other finds the controller behind an event source.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    public static class GameRunEventUtils
    {
        public static bool ValidateFilters(this GameRunEvent gameRunEvent, 
                                           List<GameRunEventFilterData> filters,
                                           GameRunEventFilterData.EFilterBehavior behavior,
                                           Object debugObj = null)
        {
            // An empty filter list accepts every event; otherwise the result starts false.
            bool validEvent = filters.Count == 0;
            for (int f = 0; f < filters.Count; f++)
            {
                // Null filters are logged with the asset name and skipped; they never count as
                // failing.
                if (filters[f] == null)
                {
                    try
                    {
                        string objName = debugObj != null ? debugObj.name : "uknown";
                        MagicDebug.DebugLogError($"Filter is null for {gameRunEvent?.GetType()} event ! In {objName} asset");
                    } 
                    catch(System.Exception ex)
                    {
                        ex.DebugLogException();
                    }
                    continue;
                }


                // Filters for other event types are skipped. The result is that of the last filter
                // evaluated: AND stops at the first false and OR at the first true. For example,
                // with OR and results false, true, false, the loop stops at the second filter and
                // returns true. If no filter applies, the result is false.
                if (filters[f].CanApplyOnEvent(gameRunEvent))
                {
                    validEvent = filters[f].IsEventValid(gameRunEvent);

                    if ((!validEvent && behavior == GameRunEventFilterData.EFilterBehavior.AND)
                        ||(validEvent && behavior == GameRunEventFilterData.EFilterBehavior.OR))
                    {
                        break;
                    }
                }
            }

            return validEvent;
        }

        /// <summary>
        /// Tries a controller first, then a behavior's controller, then a status's manager
        /// controller; any other source gives null.
        /// </summary>
        public static MagicCustomController GetControllerFromUnknownSource(object source)
        {
            if (source == null)
            {
                return null;
            }

            if (source is MagicCustomController controller)
            {
                return controller;
            }
            else if (source is MagicBehavior magicBeh)
            {
                return magicBeh.controller;
            }
            else if(source is GenericStatusBehavior status)
            {
                return status.Manager.controller;
            }

            return null;
        }
    }
}
