/*
 * Info panel for a pickable object. Init points the world follower at the object and fills in its
 * localized name, icon and device-specific action prompt, then marks the panel initialized.
 * Showing the panel plays the open sound event.
 */
using FMODUnity;
using I2.Loc;
using Magic;
using Magic.UI;
using UnityEngine;
using UnityEngine.UI;

public class PickableInfoUI : UIModule
{
    public Image pickableImage;
    public Localize pickableName;
    public ChangeImgDependingOnDevice deviceImg;
    public UIFollowWorldPosition uiFollower;

    public bool correctlyInitialized;

    [EventRef] public string openSndEvt;
    [EventRef] public string closeSndEvt;

    /// <summary>
    /// The transform parameter hides the inherited Component.transform inside this method.
    /// </summary>
    public void Init(string term, Sprite icon, Transform transform, int actionNeeded)
    {
        uiFollower.objectToFollow = transform;
        pickableName.Term = term;
        pickableImage.sprite = icon;
        deviceImg.ActionNeeded = actionNeeded;
        correctlyInitialized = true;
    }

    public override void DisplayUI(bool instant = true)
    {
        base.DisplayUI(instant);
        MagicAudio.SendGlobalEventOneShot(openSndEvt);
    }

    public override void HideUI(bool instant = true)
    {
        base.HideUI(instant);
    }
}
