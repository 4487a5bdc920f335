/*
 * On start, hides toDisable depending on whether the controller carries toCheck: DisableIfFlag
 * hides it when the flag is present, DisableIfnoFlag when it is absent. The check runs once and
 * never re-enables the object.
 */
using Magic.GPE.Link;
using Magic.Packages.MagicLoading.Runtime;
using UnityEngine;

    public class DisableOnStartIfFlag : MagicBehavior, IOnStart
{
    public void OnStart()
    {
        switch (behavior)
        {
            case Behavior.DisableIfFlag:
                if (controller.ContainsFlag(toCheck))
                {
                    toDisable.SetActive(false);
                }
                break;
            case Behavior.DisableIfnoFlag:
                if (!controller.ContainsFlag(toCheck))
                {
                    toDisable.SetActive(false);
                }
                break;
        }
    }

    public enum Behavior
    {
        DisableIfFlag,
        DisableIfnoFlag
    }

    /// <summary>
    /// Nothing is looked up; every reference comes from the serialized fields.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        
    }

    public Behavior behavior;
    public Flag toCheck;
    public GameObject toDisable;
}
