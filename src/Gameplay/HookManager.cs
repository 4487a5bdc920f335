/*
 * Grappling hook skill with two launch modes picked from the current data. In EveryWhere mode the
 * hook object flies diagonally in the facing direction until its collider touches something. In
 * OnlyGPE mode it snaps onto the nearest registered HookTarget inside the auto-hook radius. While
 * attached, each OnUpdate swings the controller around the attach point at a fixed rope length;
 * while detached in OnlyGPE mode, targets are told whether the player is near. Attaching adds a
 * gravity modifier and enters the "Hook" state, and ExitHook undoes both. OnStart subscribes the
 * collision callback, so EveryWhere shots only attach after it has run.
 */
using Magic.StateMachine;
using System.Collections.Generic;
using UnityEngine;


public class HookManager : SkillsManager.Skill, IFlagable, IOnStart, IOnUpdate, IOnDisable
{
    /// <summary>
    /// Concrete non-generic subclass so Unity can serialize the flag/data pair.
    /// </summary>
    [System.Serializable]
    public class Couple : FlagDataCouple<HookManagerData>
    {
    }

    /// <summary>
    /// Concrete list type so Unity can serialize the flag-to-data mapping.
    /// </summary>
    [System.Serializable]
    public class CustomFlagToData : FlagToDataList<HookManagerData, Couple>
    {
    }

    public GameObject hookObject;
    public UturnHandler uturn;
    public ControllerMovement move;
    public LineRenderer lineRend;
    public CollidingEnumerator hookCol;
    public GenericGravityHandler grav;
    public StateMachine statemachine;

    /// <summary>
    /// Written only through HookAttached, which keeps the gravity modifier in step with it.
    /// </summary>
    private bool hookAttached;

    private Vector2 attachPos;
    private Vector2 dirTarget;
    private float timeSinceObjectLaunched;
    private float timeSinceHooked;
    private float distToCenter;
    /// <summary>
    /// Gravity modifier registered while attached; null otherwise.
    /// </summary>
    private GenericGravityHandler.GravityModifier gravMod;
    /// <summary>
    /// Flips the swing tangent in UpdatePlayerHooked. It is reversed by ChangeSide at the end of
    /// each hooked period.
    /// </summary>
    private bool clockWise;

    public bool HookAttached
    {
        get => hookAttached; set
        {
            // Acts only on a change. It removes the current modifier and, when attaching, adds one
            // with value 0. Setting false then true therefore forces a fresh modifier.
            if (hookAttached != value)
            {
                grav.RemoveGravityModifier(gravMod);
                if (value)
                    gravMod = grav.AddGravityModifier(0f);
                else
                    gravMod = null;
            }

            hookAttached = value;
        }
    }

    public CustomFlagToData allData = new CustomFlagToData();

    /// <summary>
    /// Selects the HookManagerData that every other method reads through CurrentData.
    /// </summary>
    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    /// <summary>
    /// Missing references are searched under the controller's root. The line renderer and hook
    /// collider are searched under the hook object's parent, so they are only found when hookObject
    /// is assigned.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (grav == null)
        {
            grav = controller.transform.root.GetComponentInChildren<GenericGravityHandler>();
        }

        if (statemachine == null)
        {
            statemachine = controller.transform.root.GetComponentInChildren<StateMachine>();
        }

        if (uturn == null)
        {
            uturn = controller.transform.root.GetComponentInChildren<UturnHandler>();
        }
        if (move == null)
        {
            move = controller.transform.root.GetComponentInChildren<ControllerMovement>();
        }
        if (hookObject)
        {
            if (lineRend == null)
            {
                lineRend = hookObject.transform.parent.GetComponentInChildren<LineRenderer>();
            }

            if (hookCol == null)
            {
                hookCol = hookObject.transform.parent.GetComponentInChildren<CollidingEnumerator>(true);
            }
        }
    }

    public void LaunchHook()
    {
        switch (allData.CurrentData.behavior)
        {
            case HookManagerData.Behavior.EveryWhere:
                // Direction is (facing, 1) rotated by the controller's rotation. Facing 1 with no
                // rotation gives (1, 1), so the hook moves at about 1.41 times hookSpeed.
                dirTarget = move.GetRotation() * new Vector2(uturn.GetSpriteDirection(), 1);
                HookAttached = false;
                hookObject.transform.localPosition = Vector2.zero;
                ResetLineRend();
                hookObject.SetActive(true);
                timeSinceObjectLaunched = 0;
                timeSinceHooked = 0;
                // Shooting toward negative x selects the reversed swing direction.
                clockWise = Mathf.Sign(dirTarget.x) < 0;
                // Provisional length; OnHookTrigger replaces it with the real rope length on
                // contact.
                distToCenter = dirTarget.magnitude;
                break;
            case HookManagerData.Behavior.OnlyGPE:
                if (HookTarget.targets.Count > 0)
                {
                    // Squared distances are compared, so a radius of 30 is tested against 900. The
                    // closest target inside that radius wins.
                    float dist = float.MaxValue;
                    HookTarget target = null;
                    for (int i = 0; i < HookTarget.targets.Count; i++)
                    {
                        float distTarget = (HookTarget.targets[i].transform.position - move.GetPosition()).sqrMagnitude;
                        if (distTarget < allData.CurrentData.maxZoneAutoHookRadius * allData.CurrentData.maxZoneAutoHookRadius && distTarget < dist)
                        {
                            dist = distTarget;
                            target = HookTarget.targets[i];
                        }
                    }

                    if (target != null)
                    {
                        hookObject.transform.localPosition = Vector2.zero;
                        ResetLineRend();
                        hookObject.SetActive(true);
                        // False then true replaces any existing gravity modifier with a fresh one.
                        HookAttached = false;
                        HookAttached = true;
                        timeSinceHooked = 0;
                        hookObject.transform.position = target.transform.position;
                        attachPos = hookObject.transform.position;
                        // Rope vector from the hook's parent to the target; its length becomes the
                        // rope length.
                        dirTarget = attachPos - (Vector2)hookObject.transform.parent.position;
                        clockWise = Mathf.Sign(dirTarget.x) < 0;
                        distToCenter = dirTarget.magnitude;
                        if(statemachine)
                            statemachine.TransitionTo("Hook");
                    }
                }
                break;
            default:
                break;
        }
    }

    public void UpdateHookObject()
    {
        if (hookObject.activeInHierarchy)
        {
            // The hook moves in its parent's local space, and the line end follows it.
            hookObject.transform.localPosition += (Vector3)(dirTarget * allData.CurrentData.hookSpeed * Time.deltaTime);
            lineRend.SetPosition(1, hookObject.transform.localPosition);
        }

        // Once the flight lasts longer than maxLaunchHookObjDuration without attaching, the hook
        // is withdrawn.
        timeSinceObjectLaunched += Time.deltaTime;
        if (timeSinceObjectLaunched > allData.CurrentData.maxLaunchHookObjDuration)
        {
            ExitHook(true);
        }
    }

    public void OnStart()
    {
        hookObject.SetActive(false);

        // Without this subscription an EveryWhere shot never attaches.
        hookCol.StartCollidingEvent += OnHookTrigger;
    }

    public void OnUpdate()
    {
        if (hookObject.activeInHierarchy)
        {
            if (!HookAttached)
                UpdateHookObject();
            else
                UpdatePlayerHooked();
        }
        else if (allData.CurrentData.behavior == HookManagerData.Behavior.OnlyGPE)
        {
            // Proximity feedback runs only while no hook is out.
            CheckNearhookGPE();
        }
    }

    public void OnDisableBehavior()
    {
        ResetLineRend();
    }

    private void ResetLineRend()
    {
        if (lineRend)
        {
            lineRend.SetPosition(0, Vector2.zero);
            lineRend.SetPosition(1, Vector2.zero);
        }
    }

    private void CheckNearhookGPE()
    {
        for (int i = 0; i < HookTarget.targets.Count; i++)
        {
            // Uses the same squared-radius test as LaunchHook. Each target gets exactly one of the
            // two reactions every frame.
            if ((HookTarget.targets[i].transform.position - move.GetPosition()).sqrMagnitude < allData.CurrentData.maxZoneAutoHookRadius * allData.CurrentData.maxZoneAutoHookRadius)
            {
                HookTarget.targets[i].ReactToNearPlayer();
            }
            else
            {
                HookTarget.targets[i].ReactToFarPlayer();
            }
        }
    }

    private void OnHookTrigger(GameObject obj, Collider2D col)
    {
        // Later contacts are ignored while already attached.
        if (!HookAttached)
        {
            HookAttached = true;
            timeSinceHooked = 0;
            // pointB is the closest point on the touched collider, so the hook sits on the surface
            // it hit.
            var dist = hookCol.MyCol.Distance(col);
            hookObject.transform.position = dist.pointB;
            attachPos = hookObject.transform.position;
            // Rope length is measured from the attach point to the hook's parent.
            distToCenter = Vector2.Distance(attachPos, hookObject.transform.parent.position);
            if (statemachine)
                statemachine.TransitionTo("Hook");
        }
    }

    private void UpdatePlayerHooked()
    {
        hookObject.transform.position = attachPos;
        // Crossing the rope vector with forward gives its perpendicular in the XY plane. A rope of
        // (0, 1) yields (1, 0), and clockWise reverses this.
        Vector3 dirMove = Vector3.Cross(hookObject.transform.position - hookObject.transform.parent.position, Vector3.forward);
        dirMove.Normalize();
        if (clockWise)
            dirMove *= -1;
        Vector3 moveTo = move.GetPosition() + dirMove * allData.CurrentData.speedWhenHooked * Time.deltaTime;
        float dist = Vector2.Distance(moveTo, hookObject.transform.position);
        // A tangent step drifts outward, so the target point is pulled back onto the circle. With
        // distToCenter 5 and dist 5.2, the offset is scaled by 5/5.2.
        if (dist > distToCenter)
        {
            Vector3 moveToDir = moveTo - hookObject.transform.position;
            moveToDir *= distToCenter / dist;
            moveTo = hookObject.transform.position + moveToDir;
        }
        move.InstantMoveTo(moveTo);
        lineRend.SetPosition(1, hookObject.transform.localPosition);
        timeSinceHooked += Time.deltaTime;
        // Touching the ground ends the swing.
        if (move.GetIsGrounded())
            ExitHook(true);
        // After maxHookedDuration, Leave exits and ChangeSide reverses the swing. The timer
        // restarts either way, so ChangeSide flips every maxHookedDuration seconds.
        if (timeSinceHooked > allData.CurrentData.maxHookedDuration)
        {
            switch (allData.CurrentData.atEndofTime)
            {
                case HookManagerData.BehaviorAtEndOfTime.Leave:
                    ExitHook(true);
                    break;
                case HookManagerData.BehaviorAtEndOfTime.ChangeSide:
                    clockWise = !clockWise;
                    break;
                default:
                    ExitHook(true);
                    break;
            }
            timeSinceHooked = 0;
        }
    }

    public bool IsHookAttached()
    {
        // Both a visible hook object and the attached flag are required.
        return hookObject.activeInHierarchy && HookAttached;
    }

    public void ExitHook(bool exitState = false)
    {
        // Clears the line, hides and recentres the hook, and releases the gravity modifier through
        // the property. It leaves "Hook" only if that state is currently active.
        ResetLineRend();
        hookObject.SetActive(false);
        hookObject.transform.localPosition = Vector2.zero;
        HookAttached = false;
        if (statemachine && statemachine.IsStateActive("Hook"))
            statemachine.TransitionTo("NormalMovement");
    }

    public override bool CanUseNow()
    {
        return true;
    }

    /// <summary>
    /// Each use relaunches, resetting any hook already in flight in EveryWhere mode.
    /// </summary>
    public override void Use()
    {
        LaunchHook();
    }

    public override void UpdateSkill()
    {

    }

    public override void FixedUpdateSkill()
    {

    }

    public override SkillData GetSkillData()
    {
        // The skill system reads the same data that was selected from flags.
        return allData.CurrentData;
    }

    public override void UpdateSkillWithInput()
    {
    }
}
