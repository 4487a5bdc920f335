/*
 * Declares an empty PropertyAttribute named Collectible that carries no data.
 */
using UnityEngine;

public class Collectible : PropertyAttribute
{
}
