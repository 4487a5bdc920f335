/*
 * Swaps a character's sprite as its health drops past configured ratios. Each damage event checks
 * every threshold not used yet, and enabling the behaviour resets all thresholds and restores the
 * initial sprite.
 */
using Magic.Helpers;
using System;
using UnityEngine;

public class ChangeSpriteDependingOnLife : MagicBehavior, IOnEnable, IOnDisable
{
    [Serializable]
    public class SpriteDependingOnLife
    {
        public Sprite sprite;
        /// <summary>
        /// Set once its threshold has fired, so each swap happens at most once per enable and a
        /// later rise in LifeRatio does not bring an earlier sprite back.
        /// </summary>
        public bool Done { get; set; }
        public float healthRatio = 0.5f;
    }

    public SpriteDependingOnLife[] allSpritesDependingOnLife;
    public Sprite initialSprite;

    public SpriteRenderer spriteR;
    public ClassicHealthManager healthManager;

    protected override void LinkAllDependencies()
    {
        if (spriteR == null)
        {
            spriteR = GetComponentInChildren<SpriteRenderer>();
        }

        if (healthManager == null)
        {
            healthManager = controller.GetComponentInChildren<ClassicHealthManager>();
        }
    }

    private void OnLifeChange()
    {
        for (int i = 0; i < allSpritesDependingOnLife.Length; i++)
        {
            // All matching entries apply in array order, so the last one wins. For example, with
            // thresholds 0.5 then 0.25 and LifeRatio falling from 1 to 0.2 in one hit, the 0.25
            // sprite ends up shown.
            if (!allSpritesDependingOnLife[i].Done && healthManager.LifeRatio <= allSpritesDependingOnLife[i].healthRatio)
            {
                spriteR.sprite = allSpritesDependingOnLife[i].sprite;
                allSpritesDependingOnLife[i].Done = true;
            }
        }
    }

    public void OnEnableBehavior()
    {
        healthManager.OnReceiveDamage += OnLifeChange;

        for (int i = 0; i < allSpritesDependingOnLife.Length; i++)
        {
            allSpritesDependingOnLife[i].Done = false;
        }

        spriteR.sprite = initialSprite;
    }

    public void OnDisableBehavior()
    {
        healthManager.OnReceiveDamage -= OnLifeChange;
    }
}
