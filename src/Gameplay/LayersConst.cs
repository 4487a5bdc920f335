/*
 * Keeps the ground layer name in one shared static string.
 */
using UnityEngine;

public static class LayersConst
{
    public static string ground = "Ground";
}
