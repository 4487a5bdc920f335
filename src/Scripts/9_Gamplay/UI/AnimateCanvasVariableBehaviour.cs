/*
 * Writes each animated value to the alpha of every listed CanvasGroup, fading them all together.
 */
using UnityEngine;

public class AnimateCanvasVariableBehaviour :  AnimateVarialbeBehaviour
{
    public CanvasGroup[] canvasGroups;

    protected override void DoAnimate(float value)
    {
        for (int i = 0; i < canvasGroups.Length; i++)
        {
            canvasGroups[i].alpha = value;
        }
    }
    
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        

    }
}
