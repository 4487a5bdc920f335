/*
 * Tints every SpriteRenderer on a GameObject, or also on its children (inactive ones included if
 * asked), with one color; keepAlpha keeps each renderer's own alpha.
 */
using UnityEngine;

public interface IColorHelper
{
    static void ApplyColorToGameObject(Color color, GameObject target, bool inChildren, bool includeInactive, bool keepAlpha)
    {
        SpriteRenderer[] renderers = inChildren ? target.GetComponentsInChildren<SpriteRenderer>(includeInactive) : target.GetComponents<SpriteRenderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            Color newColor = color;
            if (keepAlpha)
            {
                newColor.a = renderers[i].color.a;
            }
            renderers[i].color = newColor;
        }
    }
}
