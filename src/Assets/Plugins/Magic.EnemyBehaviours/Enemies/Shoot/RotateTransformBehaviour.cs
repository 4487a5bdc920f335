/*
 * Turns a transform around z toward an angle that Do chooses from flag-selected data: a random
 * listed angle, the direction to the first player's center, or the first listed angle, each plus
 * an offset. OnUpdate can re-run Do every frame, then eases the rotation toward the target with
 * Quaternion.Lerp. It adds 180 degrees while the sprite faces a negative direction. SetThisFlags
 * switches the data set in use.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;

public class RotateTransformBehavior : MagicBehavior, ISpecificDecision, IOnUpdate, IFlagable
{

    [System.Serializable]
    public class Couple : FlagDataCouple<RotateTransformData>
    {

    }

    [System.Serializable]
    public class FlagToData : FlagToDataList<RotateTransformData, Couple>
    {

    }
    public FlagToData allData = new FlagToData();

    public Transform toRotate;
    public UturnHandler uturn;

    /// <summary>
    /// Target z angle in degrees. It keeps its last value whenever Do sets nothing new.
    /// </summary>
    private float targetRot;

    public void Do(string param)
    {
        switch (allData.CurrentData.mode)
        {
            case RotateTransformData.Mode.Random:
                // The integer Random.Range excludes its upper bound, so every index from 0 to
                // Length-1 can be drawn.
                targetRot = allData.CurrentData.angles[Random.Range(0, allData.CurrentData.angles.Length)] + allData.CurrentData.angleOffsetApplied;
                break;
            case RotateTransformData.Mode.FollowPlayer:
                UserControllableSimple player = PlayerSpawner.GetFirstPlayer();
                if (player)
                {
                    // Aims from the rotated transform to the player's center. If there is no
                    // player, the previous target angle stays.
                    Vector3 dir = player.movementHandler.GetControllerCenter() - toRotate.position;
                    targetRot = MagicGeometry.AngleFromVector2(dir, true) + allData.CurrentData.angleOffsetApplied;
                }
                break;
            case RotateTransformData.Mode.firstAngle:
                // An empty angle list gives 0 plus the offset.
                targetRot = (allData.CurrentData.angles.Length > 0 ? allData.CurrentData.angles[0] : 0) + allData.CurrentData.angleOffsetApplied;
                break;
        }
    }

    protected override void LinkAllDependencies()
    {
        if(uturn == null)
        {
            uturn = controller.GetComponentInChildren<UturnHandler>();
        }
    }


    public void OnUpdate()
    {

        if (allData.CurrentData.doOnUpdate)
        {
            Do(null);
        }


        if (toRotate && toRotate.transform.rotation.z != targetRot)
        {
            float calc = targetRot;
            // Example: a target of 30 with the sprite facing left becomes 210.
            if (allData.CurrentData.addUturnAngle && uturn && uturn.GetSpriteDirection() < 0)
            {
                calc += 180;
            }

            // Each frame closes a fraction of deltaTime*speed of the remaining gap. At speed 2 and
            // 60 frames per second that is about 3.3%, so the rotation eases in rather than
            // snapping.
            toRotate.transform.rotation = Quaternion.Lerp(toRotate.transform.rotation, Quaternion.Euler(0, 0, calc), Time.deltaTime * allData.CurrentData.speed);
        }
    }

    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }
}
public class RotateTransformData : GameData
{
    public enum Mode
    {
        Random,
        FollowPlayer,
        firstAngle
    }
    public RotateTransformData.Mode mode;
    public float[] angles;
    public float angleOffsetApplied;
    /// <summary>
    /// Multiplier on the per-frame Lerp fraction in OnUpdate.
    /// </summary>
    public float speed = 2;
    /// <summary>
    /// When set, 180 degrees is added while the sprite faces a negative direction.
    /// </summary>
    public bool addUturnAngle = true;

    /// <summary>
    /// When set, OnUpdate re-runs Do every frame, so the target follows the chosen mode
    /// continuously.
    /// </summary>
    public bool doOnUpdate = false;
}
