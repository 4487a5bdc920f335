/*
 * Makes the SpawnEnemiesBehavior found under the caller's root spawn count enemies of entry
 * toSpawnIndex, each at its own offset. Nothing spawns if no spawner is found.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Magic/GameActions/Utility/SpawnEnemyAction", fileName = "SpawnEnemyAction")]
public class SpawnEnemyAction : GameAction
{
    public int toSpawnIndex;
    public int count = 1;
    [FormerlySerializedAs("spawnOffset")] public Vector2 initialSpawnOffset;
    
    public List<Vector2> spawnOffsets = new List<Vector2>();

    /// <summary>
    /// Rebuilds spawnOffsets as count copies of initialSpawnOffset.
    /// </summary>
    private void Populate()
    {
        spawnOffsets.Clear();

        for (int i = 0; i < count; i++)
        {
            spawnOffsets.Add(new Vector2(initialSpawnOffset.x , initialSpawnOffset.y));
        }
    }

    public override void Action(MonoBehaviour actionCaller)
    {
        SpawnEnemiesBehavior spawner = actionCaller.transform.root.GetComponentInChildren<SpawnEnemiesBehavior>();
        if (spawner != null)
        {
            for (int i = 0; i < count; i++)
            {
                // Indexes past the end of the list fall back to initialSpawnOffset; for example,
                // count 3 with two stored offsets uses the initial offset for the third spawn.
                Vector2 offset = spawnOffsets.Count > i ? spawnOffsets[i] : initialSpawnOffset;
                spawner.DoSpawn(toSpawnIndex, offset);
            }
        }
    }
}
