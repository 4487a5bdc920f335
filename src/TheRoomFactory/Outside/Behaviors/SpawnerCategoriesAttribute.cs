using UnityEngine;

// An int field holding a spawner category, chosen by name in the inspector
public class SpawnerCategoriesAttribute : PropertyAttribute
{
}
