/*
 * Base for interaction zones that track players standing inside a 2D trigger, or inside the
 * contacts reported by a CollidingEnumerator when one is attached. Entering sets the player's
 * input of the needed type to DisabledType.low and fires toRunOnPlayerNear; leaving resets it and
 * fires toRunOnPlayerLeave. Each frame, EffectiveUpdate removes players who are gone, shows or
 * hides the subclass's icon, and reacts to the first player found pressing. A press runs
 * toRunOnPress, blocks that input until the next frame, and then either starts a cooldown or
 * disables the component. Subclasses provide ActionNeeded, which must be valid before base Awake
 * runs, and the icon methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Rewired;
using UnityEngine;

public abstract class InputNeeded : MonoBehaviour
{ 
    /// <summary>
    /// -1 sets every bit, so all layers pass.
    /// </summary>
    public LayerMask mask = -1;
    public bool isAxis = false;
    /// <summary>
    /// When true, a handled press disables the component. When false, the zone works again after
    /// the cooldown.
    /// </summary>
    public bool onlyWorkOnce = true;
    /// <summary>
    /// Seconds, counted down with Time.deltaTime; while the countdown runs, nothing else in
    /// EffectiveUpdate happens.
    /// </summary>
    public float cooldown = 1f;
    public bool showIcon = true;
    public GameObject inputGraphPosition;
    [NonSerialized,HideInInspector] public List<UserControllableSimple> exceptions = new List<UserControllableSimple>();
    public Action<UserControllableSimple> toRunOnPress;
    public Action<UserControllableSimple> toRunOnPlayerNear;
    public Action<UserControllableSimple> toRunOnPlayerLeave;
    /// <summary>
    /// When true, enter and exit still work while the component is disabled, and a press neither
    /// empties the player list nor turns off the collider.
    /// </summary>
    public bool enterAndExitTriggerIngoreInputCooldown;
    public bool useLateUpdate = false;

    protected Collider2D myCol;
    List<UserControllableSimple> currentPlayersInZone = new List<UserControllableSimple>();
    /// <summary>
    /// Cleared by a press and set again when the cooldown ends, or one frame later if there is no
    /// cooldown.
    /// </summary>
    private bool shouldRun = true;
    private bool shouldEnterExit = true;
    private float nextReactivate = 0.0f;
    private int inputType;
    private InputAction action;
    /// <summary>
    /// True while the icon is hidden, so ShowIcon and HideIcon are called only when that state
    /// changes.
    /// </summary>
    bool clean = true;
    protected CollidingEnumerator collidingEnumerator;

    public abstract int ActionNeeded { get; set; }
    
    protected abstract GameObject ButtonDisplay { get; set; }
    protected abstract void InitButtonDisplay();
    protected abstract void ShowIcon();
    protected abstract void HideIcon();
    protected abstract void InitIcon(Player player, int input, bool isAxis);

    public virtual void Awake()
    {
        myCol = GetComponent<Collider2D>();
        exceptions.Clear();
        action = ReInput.mapping.GetAction(ActionNeeded);
        inputType = InputHandlerHelper.RewiredActionToInputType(action);
        clean = true;
        InitButtonDisplay();
        collidingEnumerator = GetComponent<CollidingEnumerator>();
        if (collidingEnumerator != null)
        {
            collidingEnumerator.StartCollidingEvent += EnterTrigger;
            collidingEnumerator.ExitCollidingEvent += ExitTrigger;
        }
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (collidingEnumerator == null)
            EnterTrigger(col.gameObject,col);
    }

    /// <summary>
    /// Starts a countdown without turning off the collider, so players stay in the list.
    /// </summary>
    public void TriggerCooldown()
    {
        nextReactivate = cooldown;
    }

    /// <summary>
    /// Mask test example: layer 8 is bit 256, which the mask must contain. Each enter sets the
    /// input level again, but a player is added, and toRunOnPlayerNear fires, only once.
    /// </summary>
    public void EnterTrigger(GameObject go,Collider2D col)
    {
        if (!enterAndExitTriggerIngoreInputCooldown)
        {
            if (!shouldEnterExit || !enabled)
                return;
        }
        if((mask.value & 1 << col.gameObject.layer) == 0)
            return;

        MagicCustomController playerTarget = col.transform.GetComponentInParent<MagicCustomController>();

        if (playerTarget != null)
        {
            UserControllableSimple player = null;
            if (playerTarget.TryGetSpecificBehavior(ref player))
            {
                player.inputHandler.SetDisabledInputValue(this.inputType, DisabledType.low);
                if (!currentPlayersInZone.Contains(player))
                {
                    currentPlayersInZone.AddUniqueList( player);
                    toRunOnPlayerNear?.Invoke(player);
                }
            }
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {
        if (collidingEnumerator == null)
            ExitTrigger(col.gameObject);
    }
    /// <summary>
    /// Unlike enter, there is no layer check, and toRunOnPlayerLeave fires even for players who
    /// were never listed.
    /// </summary>
    public void ExitTrigger(GameObject go)
    {
        if (!enterAndExitTriggerIngoreInputCooldown)
        {
            if (!shouldEnterExit || !enabled)
                return;
        }

        MagicCustomController playerTarget = go.transform.GetComponentInParent<MagicCustomController>();

        if (playerTarget != null)
        {
            UserControllableSimple player = null;
            if (playerTarget.TryGetSpecificBehavior(ref player))
            {
                player.inputHandler.SetDisabledInputValue(this.inputType, DisabledType.none);
                currentPlayersInZone.Remove(player);
                toRunOnPlayerLeave?.Invoke(player);
            }
        }
    }

    void Update()
    {
        if(!useLateUpdate)
            EffectiveUpdate();
    }

    private void LateUpdate()
    {
        if (useLateUpdate)
            EffectiveUpdate();
    }

    void EffectiveUpdate()
    {
        // On the frame the countdown reaches zero, the collider and shouldRun come back, but the
        // method still returns, so presses are read from the next frame on.
        if (nextReactivate > 0)
        {
            nextReactivate -= Time.deltaTime;

            if (nextReactivate <= 0)
            {
                shouldRun = true;
                myCol.enabled = true;
            }

            return;
        }

        // Without a cooldown, this skips exactly one frame after a press.
        if (shouldRun == false && nextReactivate <= 0)
        {
            shouldRun = true;
            return;
        }

        if (!shouldRun || !enabled)
            return;

        // Drops players who are null, inactive or dead, or who neither touch the collider nor
        // stand within 50 units (2500 is 50 squared). The index steps back after RemoveAt so that
        // no entry is skipped.
        for (int i = 0; i < currentPlayersInZone.Count; i++)
        {
            if (currentPlayersInZone[i] == null || !currentPlayersInZone[i].controller.GameObject.activeInHierarchy  || currentPlayersInZone[i].healthManager.IsDead || (!myCol.CollideWith(currentPlayersInZone[i].movementHandler.MainPhysicColComp) && ((Vector2)(myCol.transform.position - currentPlayersInZone[i].movementHandler.GetPosition())).sqrMagnitude > 2500))
            {
                if(currentPlayersInZone[i] != null)
                    currentPlayersInZone[i].inputHandler.SetDisabledInputValue(InputHandlerHelper.RewiredActionToInputType(action), DisabledType.none);
                currentPlayersInZone.RemoveAt(i);
                --i;
            }
        }

        // An action id of zero or below means the zone never prompts and never reacts.
        if (ActionNeeded > 0)
        {
            if (currentPlayersInZone.Count > 0)
            {
                bool doOnce = false;

                foreach (var v in currentPlayersInZone)
                {
                    // The icon is handled once per frame, using the first listed player's input.
                    if (ButtonDisplay && doOnce == false)
                    {
                        doOnce = true;
                        if (showIcon)
                        {
                            InitIcon(currentPlayersInZone.FirstOrDefault().PlayerInput, ActionNeeded, isAxis);

                            if (clean)
                                ShowIcon();
                            clean = false;
                        }
                        else if (!clean)
                        {
                            HideIcon();
                            clean = true;
                        }
                    }

                    if (v.inputHandler.GetInputValue(inputType, DisabledType.low))
                    {
                        shouldRun = false;

                        toRunOnPress?.Invoke(v);

                        if (!clean)
                        {
                            clean = true;
                            HideIcon();
                        }

                        // For button actions, the pressed value is cleared and the input is raised
                        // to DisabledType.high.
                        if (!isAxis)
                        {
                            v.inputHandler.SetInputValue(inputType, false);
                            v.inputHandler.SetDisabledInputValue(inputType, DisabledType.high);

                        }

                        // A copy is taken because the list may be cleared below. Next frame, every
                        // player present at the press has the input set back to none.
                        List<UserControllableSimple> playersAtPress = new List<UserControllableSimple>(currentPlayersInZone);
                        Magic.Helpers.MagicUtility.RunNextFrame( () =>
                        {
                            playersAtPress.ForEach(p => p.inputHandler.SetDisabledInputValue(inputType, DisabledType.none));
                        });

                        if (!enterAndExitTriggerIngoreInputCooldown)
                        {
                            currentPlayersInZone.Clear();
                        }

                        // The collider is turned off during the cooldown, unless enter and exit
                        // ignore the cooldown.
                        if (cooldown > 0)
                        {
                            if (!enterAndExitTriggerIngoreInputCooldown)
                            {
                                myCol.enabled = false;
                            }
                            nextReactivate = cooldown;
                        }

                        // A repeatable zone handles one press per frame. A one-shot zone disables
                        // itself, which makes Unity run OnDisable.
                        if (!onlyWorkOnce)
                            break;
                        else
                        {
                            enabled = false;
                            return;
                        }
                    }
                }
            }
            else if (!clean)
            {
                HideIcon();
                clean = true;
            }
        }
    }

    public int GetPlayerInZoneCount()
    {
        return currentPlayersInZone.Count;
    }

    /// <summary>
    /// Errors are logged rather than thrown, and nothing runs until Rewired reports it is ready.
    /// </summary>
    public void ReEnableInputForAllPlayers()
    {
        try
        {
            if (ReInput.isReady)
            {
                InputAction action = ReInput.mapping.GetAction(ActionNeeded);
                foreach (UserControllableSimple v in currentPlayersInZone)
                {
                    v.inputHandler.SetDisabledInputValue(InputHandlerHelper.RewiredActionToInputType(action), DisabledType.none);
                    v.inputHandler.SetInputValue(InputHandlerHelper.RewiredActionToInputType(action), false);
                }
            }
        }
        catch (Exception e)
        {
            e.DebugLogException();
        }
    }

    public virtual void OnDisable()
    {
        ReEnableInputForAllPlayers();
        currentPlayersInZone.Clear();
        HideIcon();

        // Repeatable zones turn the collider off and clear the cooldown here; OnEnable turns the
        // collider back on.
        if (!onlyWorkOnce)
        {
            shouldRun = true;
            if (myCol != null)
            {
                myCol.enabled = false;
            }
            nextReactivate = 0;
        }
    }

    public virtual void OnEnable()
    {
        if (!myCol)
            myCol = GetComponent<Collider2D>();
        if (myCol)
            myCol.enabled = true;
    }

    /// <summary>
    /// Turning the collider off and on again resets its state.
    /// </summary>
    public void ResetCol()
    {
        myCol.enabled = false;
        myCol.enabled = true;
    }

    public void DisableCol()
    {
        if (myCol)
            myCol.enabled = false;
    }
}
