/*
 * On each enable, sets the controller's z to the value the shared Z_CategoryList maps zCategory
 * to, keeping x and y. With waitOneFrame, this happens a frame later.
 */
using Magic.Attributes;
using Magic.Helpers;
using UnityEngine;

public class Z_CategoryBehavior : MagicBehavior
{
    [Z_Category]
    public string zCategory = "Player";
    public bool waitOneFrame;

    public void OnEnable()
    {
        if(waitOneFrame)
            MagicUtility.RunNextFrame(Do);
        else
            Do();
    }
    void Do()
    {
        // Any failure, such as the lookup of zCategory failing, is swallowed and the position
        // stays unchanged.
        try
        {
            if (SingletonSerializedScriptableObject<Z_CategoryList>.Instance)
            {
                controller.transform.position = new Vector3(controller.transform.position.x, controller.transform.position.y, SingletonSerializedScriptableObject<Z_CategoryList>.Instance.nameToZValue[zCategory]);
            }
        }
        catch (System.Exception)
        {
        }
    }

    protected override void LinkAllDependencies()
    {
    }
}
