/*
 * Tints a renderer's material each frame by adding a gradient colour to the colour property's
 * start value, for a hit or a low-life feedback, then writes the start value back. Start caches
 * the material, property ID and base colour, which the animation coroutines need.
 */
using System.Collections;
using UnityEngine;

public class AnimateDamageFeedback : MagicBehavior
{
    public Renderer renderer;
    public string colorProperty = "_ColorMask";

    private Color baseColor;
    private Material materials;

    private int colorPropertyID;
    private bool isInitialized { get; set; }
    private bool isPlaying { get; set; }

    OnHitFeedback hitdata;
    OnLowlifeFeedback lowlifeData;

    public void Start()
    {
        Initialize();
    }

    public void StartHitAnimation(ControllerAnimation controllerAnimation, OnHitFeedback onHitFeedback)
    {
        hitdata = onHitFeedback;

        // A hit during a running animation only swaps hitdata, so the loop keeps its duration but
        // samples the new gradient.
        if (isPlaying) return;
        StartCoroutine(PlayingHitAnimation());
    }

    public void StartLowlifeAnimation(ControllerAnimation controllerAnimation, OnLowlifeFeedback onLowlife)
    {
        lowlifeData = onLowlife;  
        // Unlike the hit animation, this starts whatever is already playing.
        StartCoroutine(PlayingLowlifeAnimation());
    }

    IEnumerator PlayingHitAnimation()
    {
        isPlaying = true;
        // Example: a duration of 0.5 s at 0.02 s per frame advances 0.04 per frame and ends after
        // 25 frames; a duration of 0 gives an infinite step and ends after a single frame.
        float normalizer = 1.0f / hitdata.duration;
        float normalizedTime = 0f;
        
        while (normalizedTime < 1)
        {
            normalizedTime += Time.deltaTime * normalizer;
            Color grad = hitdata.blinkGradient.Evaluate(normalizedTime);
            // Colours are added, so a black gradient key leaves the base colour unchanged.
            materials.SetColor(colorPropertyID, baseColor + grad);
            yield return new WaitForEndOfFrame();
        }
        
        EndingAnimation();
    }
    
    IEnumerator PlayingLowlifeAnimation()
    {
        isPlaying = true;
        float normalizer = 1.0f / lowlifeData.duration;
        float normalizedTime = 0f;
        
        while (normalizedTime < 1)
        {
            normalizedTime += Time.deltaTime * normalizer;
            Color grad = lowlifeData.gradient.Evaluate(normalizedTime);
            // The colour is scaled by its own alpha: (1, 0, 0, 0.5) adds (0.5, 0, 0, 0.25).
            materials.SetColor(colorPropertyID, baseColor + (grad * grad.a));
            yield return new WaitForEndOfFrame();
        }
        
        EndingAnimation();
    }

    
    void EndingAnimation()
    {
        renderer.material.SetColor(colorPropertyID, baseColor);
        isPlaying = false;
    }

    void Initialize()
    {
        colorPropertyID = Shader.PropertyToID(colorProperty);
        // Unity's renderer.material gives this renderer its own material instance, so the tint
        // does not reach other objects that share the material.
        materials = renderer.material;
        baseColor = materials.GetColor(colorPropertyID);
        isInitialized = true;
    }

    protected override void LinkAllDependencies()
    {
        
    }
}
