/*
 * Rotates a movement component's rotation handler around z by random steps at random intervals,
 * using settings chosen by flags. OnEnableBehavior loads the first wait from initialTime. OnUpdate
 * counts that wait down by frame time; once it drops below zero, it draws a new wait and adds a
 * random angle offset to the handler's current local z angle. OnDisableBehavior resets the
 * rotation to zero. SetThisFlags swaps the active data set, so later draws use its ranges, and the
 * move link is looked up in the controller's children only when it was not assigned.
 */
using System;
using System.Collections.Generic;
using Magic;
using UnityEngine;

public class ErraticRotationBehavior : MagicBehavior, IOnUpdate, IFlagable, IOnEnable, IOnDisable
{
    public void OnUpdate()
    {
        // A countdown of exactly zero does not trigger, so the change waits one more frame until
        // the value goes negative.
        bool timeToChange = this.nextChange < 0f;
        if (timeToChange)
        {
            this.nextChange = UnityEngine.Random.Range(this.allData.CurrentData.timeBetweenAngleChange.x, this.allData.CurrentData.timeBetweenAngleChange.y);
            float angle = this.move.rotationHandler.localRotation.eulerAngles.z;
            bool changeSideEveryTime = this.allData.CurrentData.changeSideEveryTime;
            if (changeSideEveryTime)
            {
                float angleDelta = UnityEngine.Random.Range(this.allData.CurrentData.angleChange.x, this.allData.CurrentData.angleChange.y);
                // Here side true means the next step must be negative, and Mathf.Sign of 0 counts
                // as positive. Example: range (10, 30) draws 20 with side true; the sign is
                // positive, so the step flips to -20 and side becomes false. A following draw of
                // 20 then stays positive, so the turns alternate.
                bool wrongSide = Mathf.Sign(angleDelta) < 0f != this.side;
                if (wrongSide)
                {
                    angleDelta *= -1f;
                }
                angle += angleDelta;
                this.side = !this.side;
            }
            else
            {
                angle += UnityEngine.Random.Range(this.allData.CurrentData.angleChange.x, this.allData.CurrentData.angleChange.y);
            }
            this.move.SetRotationDirectTransform(Quaternion.Euler(0f, 0f, angle));
        }
        else
        {
            this.nextChange -= Time.deltaTime;
        }
    }

    protected override void LinkAllDependencies()
    {
        bool missingMove = this.move == null;
        if (missingMove)
        {
            this.move = base.controller.GetComponentInChildren<BaseControllerMovement>();
        }
    }

    public void SetThisFlags(List<Flag> flags)
    {
        this.allData.RefreshCurrentDataFromFlags(flags);
    }

    public void OnEnableBehavior()
    {
        this.nextChange = this.allData.CurrentData.initialTime;
    }

    public void OnDisableBehavior()
    {
        this.move.SetRotationDirectTransform(Quaternion.Euler(0f, 0f, 0f));
    }

    public ErraticRotationBehavior.FlagToData allData = new ErraticRotationBehavior.FlagToData();

    public BaseControllerMovement move;

    /// <summary>
    /// Seconds left before the next angle change, reduced by Time.deltaTime each frame.
    /// </summary>
    private float nextChange;

    /// <summary>
    /// Direction the next alternating step must take; on a new instance it is false, so the first
    /// alternating step is positive.
    /// </summary>
    private bool side;

    [Serializable]
    public class Couple : FlagDataCouple<ErraticRotationData>
    {
    }

    [Serializable]
    public class FlagToData : FlagToDataList<ErraticRotationData, ErraticRotationBehavior.Couple>
    {
    }
}
