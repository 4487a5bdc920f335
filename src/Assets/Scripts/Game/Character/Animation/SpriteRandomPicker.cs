/*
 * Cycles a SpriteRenderer through a data asset's sprites in order, with a varying delay between
 * changes. Each update either adds the frame time to a timer or, once the timer has reached the
 * current limit, shows the next sprite. Showing a sprite resets the timer and draws a new limit by
 * sampling the curve at a random point in [0,1].
 */
using UnityEngine;

public class SpriteRandomPicker : MagicBehavior, IOnUpdate
{
    public SpriteRenderer spriteRenderer;
    public SpriteRamdomPickerData spriteData;

    private float currentTimer;
    /// <summary>
    /// Starting at 0 makes the first update switch sprites at once.
    /// </summary>
    private float nextChangeLimit = 0;

    private int spriteIndex;

    private float switchSpriteEvery;
    protected override void LinkAllDependencies()
    {
        if(spriteRenderer == null)
        {
            spriteRenderer = controller.transform.root.GetComponentInChildren<SpriteRenderer>();
        }
    }

    public void OnUpdate()
    {
        NeedSpriteSwitch();
    }

    void NeedSpriteSwitch()
    {
        // The switching frame adds no time, so each delay is counted from the following frame.
        if(currentTimer >= nextChangeLimit)
        {
            SwitchSprite();
        }
        else
        {
            currentTimer += Time.deltaTime;
        }
    }

    void SwitchSprite()
    {
        if(spriteRenderer != null && spriteData != null)
        {
            currentTimer = 0;
            nextChangeLimit = spriteData.nextSpriteChange.Evaluate(Random.value);

            // Wraps the index back to the first sprite. For three sprites the order runs 0,1,2,0
            // and so on.
            if (spriteIndex >= spriteData.SpriteToPick.Length)
            {
                spriteIndex = 0;
            }

            spriteRenderer.sprite = spriteData.SpriteToPick[spriteIndex];
            spriteIndex++;
        }
    }

    /// <summary>
    /// Same timer reset, but it picks any sprite at random instead of the next in order.
    /// </summary>
    void SwitchSpriteRandom()
    {
        if (spriteRenderer != null && spriteData != null)
        {
            currentTimer = 0;
            nextChangeLimit = spriteData.nextSpriteChange.Evaluate(Random.value);
            spriteRenderer.sprite = spriteData.SpriteToPick[Random.Range(0, spriteData.SpriteToPick.Length)];
        }
    }
}
