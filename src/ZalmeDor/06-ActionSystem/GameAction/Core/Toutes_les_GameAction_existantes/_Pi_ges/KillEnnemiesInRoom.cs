/*
 * Kills enemies in the caller's room. It finds the room through the RoomChangeDetector under the
 * caller's controller and walks the controllers registered as "Enemy" in that room. Each one that
 * passes the tag filter and has a ClassicHealthManager takes damage above its maximum life.
 */
using UnityEngine;

/// <summary>
/// Cette GameAction fait mourir tous les ennemis de la salle
/// </summary>
public class KillEnnemiesInRoom : GameAction
{
    [ControllerTags]
    public string tagsToFilter;
    public override void Action(MonoBehaviour actionCaller)
    {
        if(actionCaller is MagicBehavior)
        {
            RoomChangeDetector roomChanger = (actionCaller as MagicBehavior).controller.GetComponentInChildren<RoomChangeDetector>();
            if(roomChanger != null)
            {
                var ennemies = SingletonMagic<RegisterControllerHandler>.singleton.GetAllControllerByTypeInRoom("Enemy", roomChanger.myRoom);
                if(ennemies != null)
                {
                    int index = 0;
                    int column = 0;

                    MagicCustomController controller = null;
                    // GetNext advances the index and column cursors and fills controller, and the
                    // loop ends when it returns false.
                    while(ennemies.GetNext(ref index, ref column, ref controller))
                    {
                        // Only controllers for which ContainsTag(tagsToFilter) returns true are
                        // damaged.
                        if(!controller.ContainsTag(tagsToFilter)) continue;
                        ClassicHealthManager healthManager = null;
                        if(controller.TryGetSpecificBehavior<ClassicHealthManager>(out healthManager))
                        {
                            // Deals one more than the maximum life, for example 51 for a maximum
                            // of 50, with no damage source.
                            healthManager.ApplyDamage(healthManager.CurrentMaxLife + 1, false, null);
                        }
                    }
                }
            }
        }
    }
}
