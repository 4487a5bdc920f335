public class EnemyCreator : SingletonScriptableObject<EnemyCreator>
{
}
