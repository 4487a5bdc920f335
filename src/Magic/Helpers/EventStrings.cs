/*
 * String keys that can be passed to the EventManager as message keys.
 */
namespace Magic.Helpers
{
    // Messages sent through the EventManager
    public static class EventStrings
    {
        public const string ENEMY_DEATH = "EnemyDeath";
        public const string BOSS_DEATH = "BossDeath";
        public const string MINIBOSS_DEATH = "MiniBossDeath";
    }
}
