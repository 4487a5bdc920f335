/*
 * Fades the "_Color" alpha of a set of renderers by the base class's fade value, and can pin them
 * at a world position. Start saves each renderer's color and local position and hides it with zero
 * alpha. DoAnimate scales the saved alpha by the fade value, and OnDisable hides the renderers
 * again and restores their local positions. LockWorldPosition and UnlockWorldPosition use the
 * saved local positions as offsets.
 */
using Magic.Helpers;
using System;
using UnityEngine;

public class FadeCharacterHalo : AnimateVarialbeBehaviour
{
    public Renderer[] renderers; 
    private Color[] originalColor;
    /// <summary>
    /// The property ID is computed once and shared by every instance.
    /// </summary>
    private static readonly int ColorID = Shader.PropertyToID("_Color");
    private Vector3[] localPositionOfRenderers;

    public void Start()
    {
        if (renderers == null)
        {
            // With no renderer array there is nothing to fade, so the component turns itself off.
            enabled = false;
            return;
        }

        try
        {
            originalColor = new Color[renderers.Length];
            localPositionOfRenderers = new Vector3[renderers.Length];

            for (int i = 0; i < renderers.Length; i++)
            {
                // Reading .material gives each renderer its own material instance, so fading
                // leaves shared materials alone. Renderers without _Color keep default entries in
                // both saved arrays.
                if (renderers[i].material.HasProperty(ColorID))
                {
                    originalColor[i] = renderers[i].material.GetColor(ColorID);
                    renderers[i].material.SetColor(ColorID, new Color(originalColor[i].r, originalColor[i].g, originalColor[i].b, 0));
                    localPositionOfRenderers[i] = renderers[i].transform.localPosition;
                }
            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e);
        }
    }

    /// <summary>
    /// This hides the base OnDisable, so base.OnDisable is called explicitly to drop the death
    /// subscription.
    /// </summary>
    public new void OnDisable()
    {
        base.OnDisable();
        if (renderers == null)
            return;

        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i] == null || renderers[i].material == null)
                continue;

            if (originalColor != null)
            {
                try
                {
                    renderers[i].material.SetColor(ColorID, new Color(originalColor[i].r, originalColor[i].g, originalColor[i].b, 0));
                }
                catch (Exception e)
                {
                    MagicDebug.DebugLogException(e);
                }
            }
        }

        try
        {
            UnlockWorldPosition();
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e);
        }
    }


    protected override void DoAnimate(float value)
    {
        if (renderers == null)
            return;

        for (int i = 0; i < renderers.Length; ++i)
        {
            try
            {
                if (!renderers[i].material.HasProperty(ColorID))
                    continue;

                var result = renderers[i].material.GetColor(ColorID);
                // Keeps the current RGB and scales only the saved alpha: a saved alpha of 0.8 with
                // value 0.5 gives 0.4.
                renderers[i].material.SetColor(ColorID, new Color(result.r, result.g, result.b, originalColor[i].a * value));
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogException(e);
            }
        }
    }

    private void UnlockWorldPosition()
    {
        if (renderers == null || localPositionOfRenderers == null)
            return;

        try
        {
            for (int i = 0; i < localPositionOfRenderers.Length; i++)
            {
                if (renderers[i])
                {
                    renderers[i].transform.localPosition = localPositionOfRenderers[i];
                }
            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e);
        }

    }

    public void LockWorldPosition(Vector3 lockPosition)
    {
        if (renderers == null || localPositionOfRenderers == null)
            return;

        try
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i])
                {
                    // Each renderer is placed in world space at lockPosition plus its saved local
                    // offset; UnlockWorldPosition puts the saved local positions back.
                    renderers[i].transform.position = lockPosition + localPositionOfRenderers[i];
                }
            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e);
        }

    }
}
