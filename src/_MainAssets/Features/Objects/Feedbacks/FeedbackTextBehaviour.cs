/*
 * Drives one pooled floating-text instance. Awake caches the prefab's colour and scale so later
 * setters work relative to them. Each OnEnable restarts a countdown from the length of the
 * animator's current state. Update returns the object to the pool when that countdown ends. The
 * setters are called by FeedbackTextSpawner after the object is spawned.
 */
using I2.Loc;
using Magic.Packages.MagicLoading.Runtime.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class FeedbackTextBehaviour : MonoBehaviour
{
    [FormerlySerializedAs("damageText")] public TextMeshPro text;
    public Localize localizeText;

    public Transform sizeHolder;
    public Animator animator;
    public SpriteRenderer sprite;

    /// <summary>
    /// Guards Update so the countdown runs only after Init has read the animation length.
    /// </summary>
    protected bool init = false;
    protected float timer;
    protected float animDuration;

    /// <summary>
    /// Cached only in Awake, so they keep the prefab's values across pool reuses.
    /// </summary>
    private Color defaultColor;
    private Vector3 defaultSize;

    public virtual void Awake()
    {
        if (text != null)
        {
            defaultColor = text.color;
        }

        if (sizeHolder != null)
        {
            defaultSize = sizeHolder.localScale;
        }
    }

    public void OnEnable()
    {
        Init();
    }

    protected virtual void Init()
    {
        init = false;
        // Uses the state playing on layer 0 at enable time; the text lives exactly that long.
        timer = animator.GetCurrentAnimatorStateInfo(0).length;
        animDuration = timer;
        init = true;
    }

    public virtual void Update()
    {
        if (init)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                // Releasing through the PooledObject component lets the pool re-enable this object
                // later, which restarts the timer through OnEnable.
                Magic.Packages.MagicLoading.Runtime.Loading.PoolManager.Release(GetComponent<PooledObject>());
            }
        }
    }

    public void SetText(string damage)
    {
        text.text = damage;
    }

    public void SetLocalizeText(string term)
    {
        if (localizeText)
        {
            // A Localize component translates the term itself; without one, the translation is
            // fetched once and written directly.
            localizeText.Term = term;
        }
        else
        {
            text.text = LocalizationManager.GetTermTranslation(term);
        }
    }

    public void ReinitColor()
    {
        text.color = defaultColor;
    }

    public void SetTextColor(Color color)
    {
        text.color = color;
    }

    public void SetSpriteImage(Sprite image)
    {
        sprite.sprite = image;
    }

    public void SetScaleMultiplier(float multiplier)
    {
        if (sizeHolder == null)
        {
            return;
        }
        // Scales relative to the cached prefab scale, so repeated calls do not compound: a default
        // of (1, 1, 1) with multiplier 1.5 gives (1.5, 1.5, 1.5).
        sizeHolder.localScale = defaultSize * multiplier;
    }
}
