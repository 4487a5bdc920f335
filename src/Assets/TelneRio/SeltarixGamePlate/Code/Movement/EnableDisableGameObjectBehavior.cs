/*
 * Runs as a decision action: Do activates every non-null object in toEnable, then deactivates
 * every non-null object in toDisable, ignoring its parameter.
 */
using UnityEngine;

public class EnableDisableGameobjectBehavior : MagicBehavior, ISpecificDecision
{
    #region Public Variables
    

    public GameObject[] toEnable;
    public GameObject[] toDisable;
    #endregion Public Variables


    #region Methods

    public void Do(string param)
    {
        for (int i = 0; i < toEnable.Length; i++)
        {
            if (toEnable[i])
            {
                toEnable[i].SetActive(true);
            } 
        }
        // Disabling runs second, so an object in both arrays ends inactive.
        for (int i = 0; i < toDisable.Length; i++)
        {
            if (toDisable[i])
            {
                toDisable[i].SetActive(false);
            } 
        }
    } 

    protected override void LinkAllDependencies()
    {

    }
    #endregion 
}
