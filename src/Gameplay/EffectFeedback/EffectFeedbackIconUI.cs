using UnityEngine;
using UnityEngine.UI;

// One icon of a status on the player's HUD: its sprite, the time left as the timer's scale, given back to the manager when the status ends
public class EffectFeedbackIconUI : MonoBehaviour
{
    public Image backgroundImage;
    public Image cooldownImage;
    public Image timerImage;

    public EffectFeedbackUIManager Manager { get; set; }
    public GenericStatusBehavior AssociatedStatuBehaviour { get; private set; }

    public void InitStatu(GenericStatusData data, GenericStatusBehavior statuBhv)
    {
        AssociatedStatuBehaviour = statuBhv;
        backgroundImage.sprite = data.HUDIcon;
        statuBhv.OnEnd += OnStatuEnd;
        RefreshTimer();
    }

    private void Update()
    {
        if (AssociatedStatuBehaviour != null)
        {
            RefreshTimer();
        }
    }

    private void RefreshTimer()
    {
        float ratio = AssociatedStatuBehaviour.MaxDuration > 0f ? Mathf.Clamp01(AssociatedStatuBehaviour.RemainingTime / AssociatedStatuBehaviour.MaxDuration) : 1f;
        Vector3 scale = timerImage.transform.localScale;
        scale.x = ratio;
        timerImage.transform.localScale = scale;
    }

    private void OnStatuEnd(GenericStatusBehavior statuBhv)
    {
        statuBhv.OnEnd -= OnStatuEnd;
        AssociatedStatuBehaviour = null;
        gameObject.SetActive(false);
        Manager.UnRegisterEffet(this);
    }
}
