/*
 * Tracks how many spawned enemies are still alive. On enable it subscribes in one of two ways.
 * Either it listens for projectile shots and then to the spawn event of each shot projectile that
 * has a SpawnEnemiesBehavior, or it listens directly to this controller's own enemy spawning. Each
 * spawned controller with a SimpleDeathManager is counted and watched, and its death removes it
 * from the count, so GetNbEnnemiesSpawned reports the live total.
 */
using UnityEngine;

public class CountSpawnEnnemiesHandler : MagicBehavior, IOnEnable, IOnDisable
{
    /// <summary>
    /// When true, counts enemies spawned by this controller's projectiles; when false, counts the
    /// controller's own spawns.
    /// </summary>
    public bool lookProjectileInsteadOfSelf = true;
    public ProjectileAttackBehavior projectileAttackBehavior;
    public MultipleProjectileAttackBehavior multProjectileAttackBehavior;
    public SpawnEnemiesBehavior spawnEnemiesBehavior;

    /// <summary>
    /// For example, three counted spawns followed by one death leave 2.
    /// </summary>
    private int nbSpawnedEnnemies = 0;

    protected override void LinkAllDependencies()
    {
        if (projectileAttackBehavior == null)
            projectileAttackBehavior = controller.GetComponentInChildren<ProjectileAttackBehavior>();
        if (multProjectileAttackBehavior == null)
            multProjectileAttackBehavior = controller.GetComponentInChildren<MultipleProjectileAttackBehavior>();
        if (spawnEnemiesBehavior == null)
            spawnEnemiesBehavior = controller.GetComponentInChildren<SpawnEnemiesBehavior>();
    }

    public void OnEnableBehavior()
    {
        if (lookProjectileInsteadOfSelf)
        {
            if (projectileAttackBehavior != null)
                projectileAttackBehavior.toDoOnProjectileShoot += OnProjectileSpawned;
            if (multProjectileAttackBehavior != null)
                multProjectileAttackBehavior.toDoOnProjectileShoot += OnProjectileSpawned;
        }
        else
        {
            if (spawnEnemiesBehavior)
                spawnEnemiesBehavior.toDoOnEnnemiesSpawned += OnEnemySpawned;
        }
    }

    /// <summary>
    /// Removes the subscriptions made on enable, choosing which ones by the same flag.
    /// </summary>
    public void OnDisableBehavior()
    {
        if (lookProjectileInsteadOfSelf)
        {
            if (projectileAttackBehavior != null)
                projectileAttackBehavior.toDoOnProjectileShoot -= OnProjectileSpawned;
            if (multProjectileAttackBehavior != null)
                multProjectileAttackBehavior.toDoOnProjectileShoot -= OnProjectileSpawned;
        }
        else
        {
            if (spawnEnemiesBehavior)
                spawnEnemiesBehavior.toDoOnEnnemiesSpawned -= OnEnemySpawned;
        }
    }

    public void OnProjectileSpawned(MagicCustomController projSpawned)
    {
        // Projectiles without a SpawnEnemiesBehavior are ignored.
        if (projSpawned && projSpawned.TryGetSpecificBehavior<SpawnEnemiesBehavior>(out SpawnEnemiesBehavior projSpawnEnemies))
        {
            projSpawnEnemies.toDoOnEnnemiesSpawned += OnEnemySpawned;
        }
    }

    public void OnEnemySpawned(MagicCustomController spawnedController)
    {
        // Spawns without a SimpleDeathManager are never counted, since their death could not be
        // observed.
        if (spawnedController && spawnedController.TryGetSpecificBehavior<SimpleDeathManager>(out SimpleDeathManager deathManager))
        {
            deathManager.OnDeath += OnEnemyDeath;
            nbSpawnedEnnemies++;
        }
    }

    public void OnEnemyDeath(DeathManager deathManager)
    {
        if (deathManager)
        {
            // Unsubscribing stops a later death event from this manager from decrementing the
            // count again. The count still drops when the passed manager is null.
            deathManager.OnDeath -= OnEnemyDeath;
        }
        nbSpawnedEnnemies--;
    }

    public int GetNbEnnemiesSpawned()
    {
        return nbSpawnedEnnemies;
    }
}
