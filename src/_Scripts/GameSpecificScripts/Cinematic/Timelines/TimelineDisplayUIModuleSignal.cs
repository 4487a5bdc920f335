/*
 * Shows or hides a UI module from timeline signals, either the assigned one or one looked up by
 * name through the module manager singleton. Every call passes false.
 */
using UnityEngine;
using Magic.UI;


public class TimelineDisplayUIModuleSignal : MonoBehaviour
{   
    public UIModule targetUIModule;
    
    public void DisplayTargetUIModule()
    {
        // An unassigned module does nothing.
        if (targetUIModule)
        {
            targetUIModule.DisplayUI(false);
        }
    }

    public void HideTargetUIModule()
    {
        if (targetUIModule)
        {
            targetUIModule.HideUI(false);
        }
    }

    public void DisplayUIModule(string uiModuleName)
    {
        UIModuleManager.singleton.DisplayModule(uiModuleName, false);
    }

    public void HideUIModule(string uiModuleName)
    {
        UIModuleManager.singleton.HideModule(uiModuleName, false);
    }
}
