/*
 * Cycles a laser through four states: off, growing to full size, full size (Idle), and shrinking.
 * OnUpdate drives the states with one timer that is reset to zero on every state change. Growing
 * and shrinking scale AdaptLaser's SizeLimitationRatio linearly over their configured durations,
 * and the off state deactivates the laser object. Enabling picks the starting state from the data,
 * and disabling forces the full-size Idle state.
 */
using UnityEngine;
using I2.Loc;

using Magic.RoomEditor;

public class IntermittentLaser : MagicBehavior, IOnUpdate, IOnEnable, IOnDisable {
    public AdaptLaser adaptLaser;

    public enum State { Off, Idle, FromOffToIdle, FromIdleToOff }
    State currentState;

    /// <summary>
    /// Seconds spent in the current state; it is reset by each transition method and advanced at
    /// the end of OnUpdate.
    /// </summary>
    float currenTime;

    [System.Serializable]
    public class DataCouple : FlagDataCouple<IntermittentLaserData> { }
    [System.Serializable]
    public class FlagToData : FlagToDataList<IntermittentLaserData, DataCouple> { }

    [Space]
    public FlagToData allData = new FlagToData();

    protected override void LinkAllDependencies() {
        if (adaptLaser == null) {
            adaptLaser = controller.GetComponentInChildren<AdaptLaser>();
        }
    }

    public void OnUpdate() {
        switch (currentState) {
            case State.Off:
                // The comparison is strict and is checked before the timer is advanced. With an
                // offTime of 3, the state changes on the first frame that starts with more than 3
                // seconds elapsed.
                if (currenTime > allData.CurrentData.offTime) {
                    FromOffToIdle();
                }
                break;
            case State.Idle:
                if (currenTime > allData.CurrentData.idleTime) {
                    FromIdleToOff();
                }
                break;
            case State.FromOffToIdle:
                // With a toFullSizeTime of 1 and 0.5 seconds elapsed, the ratio is 0.5. On the
                // final frame it can slightly exceed 1, but GoIdle then sets it back to 1.
                adaptLaser.SizeLimitationRatio = currenTime / allData.CurrentData.toFullSizeTime;
                if (currenTime > allData.CurrentData.toFullSizeTime) {
                    GoIdle();
                }
                break;
            case State.FromIdleToOff:
                // With a removeDuration of 1 and 0.25 seconds elapsed, the ratio is 1 - 0.25 =
                // 0.75, and it shrinks towards 0 until GoOff.
                adaptLaser.SizeLimitationRatio = 1 - currenTime / allData.CurrentData.removeDuration;
                if (currenTime > allData.CurrentData.removeDuration) {
                    GoOff();
                }
                break;
            default:
                break;
        }
        // The timer is added after the switch, so the first frame of a new state reads zero
        // elapsed time.
        currenTime += Time.deltaTime;
    }

    public void OnDisableBehavior() {
        // Leaves the laser active at full size, so it is in that state until the next enable picks
        // a start state.
        GoIdle();
    }

    public void OnEnableBehavior() {
        if (allData.CurrentData.startOff) {
            if (allData.CurrentData.immediatlyTransitionToIdleAtStart) {
                // With immediatlyTransitionToIdleAtStart, the laser starts growing from zero right
                // away; otherwise it first stays off for the whole offTime.
                FromOffToIdle();
            } else {
                GoOff();
            }
        } else {
            GoIdle();
        }
    }

    private void FromOffToIdle() {
        adaptLaser.SizeLimitationRatio = 0;
        currentState = State.FromOffToIdle;
        currenTime = 0;
        adaptLaser.gameObject.SetActive(true);
    }
    private void FromIdleToOff() {
        adaptLaser.SizeLimitationRatio = 1;
        currentState = State.FromIdleToOff;
        currenTime = 0;
        adaptLaser.gameObject.SetActive(true);
    }

    private void GoIdle() {
        adaptLaser.SizeLimitationRatio = 1;
        currentState = State.Idle;
        currenTime = 0;
        adaptLaser.gameObject.SetActive(true);
    }

    private void GoOff() {
        adaptLaser.SizeLimitationRatio = 0;
        currentState = State.Off;
        currenTime = 0;
        adaptLaser.gameObject.SetActive(false);
    }
}

public class IntermittentLaserData : GameData {
    /// <summary>
    /// With these defaults one full cycle takes about 3 + 1 + 5 + 1 = 10 seconds.
    /// </summary>
    public float offTime = 3;
    public float idleTime = 5;
    public float toFullSizeTime = 1;
    public float removeDuration = 1;
    public bool startOff = true;
    public bool immediatlyTransitionToIdleAtStart = true;
}
