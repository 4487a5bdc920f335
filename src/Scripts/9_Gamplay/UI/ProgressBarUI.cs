/*
 * Displays a ratio by scaling a fill transform on x. ApplyNewProgressRatio sets the target ratio,
 * clamped to 0..1, and either snaps the fill to it or leaves Update to move the displayed ratio
 * toward it. That movement runs at fillSpeed per second of unscaled time, so it continues while
 * the game is paused. An auxiliary fill takes its own ratio in percent, and the value text shows
 * current over max.
 */
using UnityEngine;
using UnityEngine.UI;

// A bar filled to a ratio (life, progress), its fill scaled on x, moving toward the ratio unless told to be instant
public class ProgressBarUI : MonoBehaviour
{
    public Transform fill;
    public Transform auxiliaryFill;
    public Text valueText;
    public float fillSpeed = 2f;

    public float MaxValue { get; private set; } = 1f;
    public float ProgressRatio { get; private set; } = 1f;
    public float DisplayedRatio { get; private set; } = 1f;

    // In percent of the bar
    public float AuxiliaryRatio
    {
        get => auxiliaryRatio;
        set
        {
            auxiliaryRatio = value;
            SetFill(auxiliaryFill, auxiliaryRatio / 100f);
        }
    }
    private float auxiliaryRatio;

    public void InitProgressBar(float maxValue)
    {
        MaxValue = maxValue;
        // Forced so that a bar already at ratio 1 is still redrawn, and instant so it does not
        // animate.
        ApplyNewProgressRatio(1f, true, true);
    }

    public void ApplyNewMaxLife(float changeRatio)
    {
        // Only scales MaxValue and leaves the ratio and fill as they are; for example, max 100
        // with a change of 1.5 gives 150.
        MaxValue *= changeRatio;
    }

    public void ApplyNewProgressRatio(float ratio, bool force = false, bool instant = false)
    {
        // A ratio equal to the current one is ignored unless forced, so setting 0.5 twice does
        // nothing the second time.
        if (!force && Mathf.Approximately(ratio, ProgressRatio))
        {
            return;
        }
        ProgressRatio = Mathf.Clamp01(ratio);
        if (instant)
        {
            DisplayedRatio = ProgressRatio;
            SetFill(fill, DisplayedRatio);
        }
    }

    public void UpdateValues(float current, float max)
    {
        MaxValue = max;
        if (valueText)
        {
            // Rounded up, so a value of 0.2 shows as 1 rather than 0.
            valueText.text = Mathf.CeilToInt(current) + "/" + Mathf.CeilToInt(max);
        }
    }

    private void Update()
    {
        if (DisplayedRatio != ProgressRatio)
        {
            // For example, moving from 1 toward 0.5 with fillSpeed 2 and a 0.1 s frame steps by
            // 0.2, giving 0.8.
            DisplayedRatio = Mathf.MoveTowards(DisplayedRatio, ProgressRatio, fillSpeed * Time.unscaledDeltaTime);
            SetFill(fill, DisplayedRatio);
        }
    }

    private static void SetFill(Transform bar, float ratio)
    {
        // A missing transform is skipped, so fill and auxiliaryFill are optional.
        if (bar)
        {
            Vector3 scale = bar.localScale;
            scale.x = ratio;
            bar.localScale = scale;
        }
    }
}
