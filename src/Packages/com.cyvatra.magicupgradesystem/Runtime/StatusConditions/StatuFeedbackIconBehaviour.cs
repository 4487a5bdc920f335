/*
 * Drives one pooled UI icon that shows a status above a character. Setup binds the icon to a
 * GenericStatusBehavior, applies its icon settings and makes it follow the owner's controller
 * transform. Update then slides the icon toward its slot in the owner's row of icons and refreshes
 * the stack counter. ReleaseIcon plays the hide animation, freezes updates and returns the object
 * to the pool half a second later.
 */
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatuFeedbackIconBehaviour : MonoBehaviour
{
    #region Public Fields

    public Animator animator;
    public FollowPosition follow;
    public TextMeshProUGUI counter;
    public Image imageRef;
    public float moveSpeed = 1f;
    public Transform scaleHolder;

    #endregion

    #region Private Fields
    private Vector3 defaultScale;
    private Vector2 initialPosition;
    private bool displayCounter;
    private PooledObject poolObj;
    private bool stopUpdate = false;

    #endregion

    #region Properties

    public GenericStatusBehavior AssociatedStatus { get; private set; }

    #endregion

    #region Unity Lifecycle

    public void Awake()
    {
        // Captured once, so each Setup scales from the prefab size rather than compounding earlier
        // sizes.
        defaultScale = scaleHolder.localScale;
        poolObj = GetComponent<PooledObject>();
    }

    #endregion

    #region Class Functions

    internal void Setup(GenericStatusBehavior status, StatusFeedbackDataList.IconSettings iconSettings, Vector3 position)
    {
        AssociatedStatus = status;
        scaleHolder.localScale = defaultScale * iconSettings.size;
        imageRef.sprite = iconSettings.icon;
        this.transform.localPosition = Vector3.zero;
        this.transform.localScale = Vector3.one;
        follow.followThis = status.Manager.controller.transform;
        this.initialPosition = position;
        this.displayCounter = iconSettings.displayStackCount;
        counter.gameObject.SetActive(false);
        stopUpdate = false;
    }

    public void Update()
    {
        if (stopUpdate)
        {
            return;
        }

        if (!AssociatedStatus.Manager)
        {
            return;
        }

        // Falls back to a spacing of 1 when the manager has no StatuManagerData.
        float offsetBetweenIcon = AssociatedStatus.Manager.statuMngdata ? AssociatedStatus.Manager.statuMngdata.offsetBetweenIcon : 1f;
        // Centres the row: with 3 icons and spacing 5, globalOffset is -5, so indices 0, 1 and 2
        // sit at -5, 0 and +5 from initialPosition.
        float globalOffset = -(((AssociatedStatus.Manager.FeedbackHandler.CurrentFeedbackInfos.Count - 1) * offsetBetweenIcon) / 2f);
        int index = AssociatedStatus.Manager.FeedbackHandler.GetIndexOfStatus(AssociatedStatus);
        Vector2 wantedPosition = initialPosition + Vector2.right * (globalOffset + (index * offsetBetweenIcon));
        // Vector2.Lerp clamps t at 1, so a large moveSpeed or frame time snaps straight to the
        // slot.
        scaleHolder.transform.localPosition = Vector2.Lerp(scaleHolder.transform.localPosition, wantedPosition, moveSpeed * Time.deltaTime);
        // Shown only for icons set to display stacks and only above one stack.
        counter.gameObject.SetActive(displayCounter ? AssociatedStatus.NbStacks > 1 : false);
        counter.text = AssociatedStatus.NbStacks.ToString();
    }

    public void ReleaseIcon()
    {
        animator.SetTrigger("Hide");
        // Stops repositioning and counter updates while the hide animation plays.
        stopUpdate = true;
        counter.gameObject.SetActive(false);
        // After 0.5 seconds the follow target is cleared so the pooled icon no longer tracks its
        // old owner, then it goes back to the pool.
        MagicUtility.RunAfter(() =>
        {
            follow.followThis = null;
            PoolManager.Release(poolObj);
        }, 0.5f);
    }

    #endregion
}
