/*
 * Places two procedural leg targets on the room's tile grid and raises the character's visual to
 * match them. Each FixedUpdate, Raycast scans the tile columns below each leg's offset point for
 * ground. Depending on distance and on what the opposite leg is doing, it then either moves the
 * foot through a timed coroutine step or only records the new desired spot. Update copies each
 * foot's current position to its IK target transform, and AjustVisualBasedOnLeg sets the visual
 * height from the feet's average y. OnEnable pairs the legs and resets them before this loop runs,
 * and it detaches visualRoot until death reattaches it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IkManager : MagicBehavior
{
    /// <summary>
    /// Each of these is resolved from the controller's children when left unset; room supplies the
    /// tile grid and uturn supplies the facing sign that scales offsets.
    /// </summary>
    public RoomChangeDetector room;
    public BaseControllerMovement move;
    public UturnHandler uturn;
    public Rigidbody2D rigidbody2D;
    public DeathManager deathManager;

    /// <summary>
    /// visual is repositioned on every physics step, while visualRoot is unparented while enabled
    /// and reparented on death.
    /// </summary>
    public Transform visual;
    public Transform visualRoot;

    //IK
    [Serializable]
    public class IkManagerCouple : FlagDataCouple<IkManagerData>
    {
    };
    [Serializable]
    public class IkManagerFlagToData : FlagToDataList<IkManagerData, IkManagerCouple>
    {
    };
    /// <summary>
    /// Every tuning value is read through allData.CurrentData at the moment it is used.
    /// </summary>
    public IkManagerFlagToData allData = new IkManagerFlagToData();

    /// <summary>
    /// Per-leg state: desiredTargetPos is where the last scan found footing, and
    /// currentTargetPosition is where the foot actually is. A running lerpCoroutine moves the foot
    /// from targetPosStartLerp to targetPosStopLerp.
    /// </summary>
    [Serializable]
    public class IKLeg
    {
        public Transform target;
        public Transform legOrigin;
        public IKLeg oppositeLeg;

        [HideInInspector] public float currentRaycastDifference;
        [HideInInspector] public Vector2 targetPosStartLerp;
        public Vector2 targetPosStopLerp;
        public Vector2 currentTargetPosition;
        [HideInInspector] public Vector2 desiredTargetPos;

        public Coroutine lerpCoroutine;

        /// <summary>
        /// Set while a height-change step is under way; it lets the opposite leg start a long step
        /// and stops the opposite leg from starting its own height-change step.
        /// </summary>
        [HideInInspector] public bool isOnEdge;

        /// <summary>
        /// Compares the opposite foot's current y with the floor of its desired y. For example,
        /// desired 4.0 and current 4.3 mid-step gives 0.3, so the leg is not grounded; any current
        /// y at or below 4.0 counts as grounded.
        /// </summary>
        public bool isOppositeLegGrounded()
        {
            return oppositeLeg.currentTargetPosition.y - Mathf.Floor(oppositeLeg.desiredTargetPos.y) < 0.001f;
        }
    }
    /// <summary>
    /// OnEnable and ResetIK index legs 0 and 1 directly, so the list needs at least two entries,
    /// and Raycast reads oppositeLeg for every leg.
    /// </summary>
    public List<IKLeg> legs = new List<IKLeg>();

    /// <summary>
    /// Fields already set in the inspector are kept; rigidbody2D and the two transforms are not
    /// resolved here.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (room == null)
        {
            room = controller.GetComponentInChildren<RoomChangeDetector>();
        }

        if (move == null)
        {
            move = controller.GetComponentInChildren<BaseControllerMovement>();
        }

        if (uturn == null)
        {
            uturn = controller.GetComponentInChildren<UturnHandler>();
        }

        if (deathManager == null)
        {
            deathManager = controller.GetComponentInChildren<DeathManager>();
        }
    }

    public void OnEnable()
    {
        legs[0].oppositeLeg = legs[1];
        legs[1].oppositeLeg = legs[0];
        // Runs before ResetIK, whose Raycast reads room.myRoom for its grid lookups.
        room.DoCheck(controller.transform.position);
        ResetIK();
        deathManager.OnDeath += ResetTransform;
        // Once detached, the visual no longer inherits the controller's transform; ResetTransform
        // puts it back under the controller on death.
        visualRoot.SetParent(null);
    }

    private void ResetTransform(DeathManager deathManager)
    {
        visualRoot.SetParent(controller.transform);
    }

    void OnDisable()
    {
    }

    /// <summary>
    /// Lerp coroutines also resume once per frame, so the IK targets follow a stepping foot every
    /// frame even though Raycast runs on the physics step.
    /// </summary>
    public void Update()
    {
        for (var i = 0; i < legs.Count; i++)
        {
            var currLeg = legs[i];
            currLeg.target.position = currLeg.currentTargetPosition;
        }
    }

    void FixedUpdate()
    {
        Raycast();
        AjustVisualBasedOnLeg();
    }

    /// <summary>
    /// With isInit true, both stepping branches are skipped, so only desiredTargetPos is written
    /// and ResetIK can snap the feet to it.
    /// </summary>
    public void Raycast(bool isInit = false)
    {
        for (var i = 0; i < legs.Count; i++)
        {
            Vector2 legPos = legs[i].legOrigin.position;
            // The whole offset vector, y included, is multiplied by GetSpriteDirection().
            Vector2 desiredLegPos = legPos + allData.CurrentData.desiredOffset * uturn.GetSpriteDirection();
            Vector2Int originCell = room.myRoom.WorldToCell(desiredLegPos);
            Vector2Int offsetCell = originCell;

            bool onTheWall = false;
            // If the offset point is already inside ground, it counts as a wall and the search
            // column moves one cell back against the facing direction.
            if (room.myRoom.IsAnyGround(room.myRoom.GetGroundTileAtCoords(offsetCell)))
            {
                onTheWall = true;
                originCell.x += ((int)uturn.GetSpriteDirection()) * -1;
            }

            // Scans from one cell above the origin down to four cells below and stops at the first
            // ground tile; for example, origin row 10 with ground at row 8 breaks at j = 2.
            for (var j = -1; j < 5; j++)
            {
                offsetCell = originCell;

                offsetCell.y -= j;
                var tileData = room.myRoom.GetGroundTileAtCoords(offsetCell);

                if (room.myRoom.IsAnyGround(tileData))
                {
                    break;
                }
            }

            // This moves to the free cell above the ground, row 9 in that example. If no ground
            // was found, the loop left origin-4, so the result is origin-3.
            offsetCell.y += 1;

            var targetPos = room.myRoom.CellToWorld(offsetCell);

            // On open ground the target keeps the offset point's sub-cell x, so 3.4 adds 0.4.
            // Against a wall facing positive x it gets 0.99 more, and facing negative x it stays
            // at CellToWorld's x.
            if (!onTheWall)
            {
                targetPos.x += desiredLegPos.x - Mathf.Floor(desiredLegPos.x);
            }
            else if (uturn.GetSpriteDirection() > 0)
            {
                targetPos.x += 0.99f;
            }

            // A long step starts only when the foot is further than maxRaycastDistance from the
            // new target and the other leg is grounded, on an edge, or both legs are airborne.
            // Comparing squared lengths avoids a square root.
            var xDif = targetPos - legs[i].currentTargetPosition;
            //if the difference between target position and final target position is too high, lerp between the two
            if (!isInit && xDif.sqrMagnitude > allData.CurrentData.maxRaycastDistance * allData.CurrentData.maxRaycastDistance && (legs[i].isOppositeLegGrounded() ||
                    legs[i].oppositeLeg.isOnEdge ||
                    (!legs[i].isOppositeLegGrounded() && !legs[i].oppositeLeg.isOppositeLegGrounded())))
            {
                legs[i].targetPosStartLerp = legs[i].currentTargetPosition;
                legs[i].targetPosStopLerp = targetPos;
                // If the target is more than maxRaycastDistance from the other foot in x, the step
                // starts half that distance behind the target rather than at the foot; with max 1
                // and facing +1, it starts 0.5 behind.
                if (Mathf.Abs(targetPos.x - legs[i].oppositeLeg.currentTargetPosition.x) > allData.CurrentData.maxRaycastDistance)
                {
                    legs[i].targetPosStartLerp = targetPos;
                    legs[i].targetPosStartLerp.x -= allData.CurrentData.maxRaycastDistance / 2 * uturn.GetSpriteDirection();
                }
                // Stopping any running step first keeps two coroutines from writing the same leg.
                if (legs[i].lerpCoroutine != null)
                {
                    StopCoroutine(legs[i].lerpCoroutine);
                    legs[i].isOnEdge = false;
                }
                legs[i].lerpCoroutine = StartCoroutine(LerpTargetBetweenPosCoroutine(legs[i], i));
            }
            else
            {
                //if the previous position is different and the opposite leg is NOT on an edge (meaning the experience will look choppy and stupid, except when this leg detected a wall)
                if (!isInit && legs[i].desiredTargetPos.y != targetPos.y && (!legs[i].oppositeLeg.isOnEdge))
                {
                    // If the old desired spot is within sqrt(0.3), about 0.55, of the other foot,
                    // or nearer this foot than the other foot, the new spot is only recorded and
                    // the foot does not move.
                    if ((legs[i].desiredTargetPos - legs[i].oppositeLeg.currentTargetPosition).sqrMagnitude < 0.3f)
                    {
                        legs[i].desiredTargetPos = targetPos;
                        continue;
                    }

                    if (
                        (legs[i].desiredTargetPos - legs[i].currentTargetPosition).sqrMagnitude <
                        (legs[i].desiredTargetPos - legs[i].oppositeLeg.currentTargetPosition).sqrMagnitude)
                    {
                        legs[i].desiredTargetPos = targetPos;
                        continue;
                    }

                    //if desired target pos is higher (Cliffy) => would look weird going down
                    if (legs[i].desiredTargetPos.y > targetPos.y)
                    {
                        legs[i].targetPosStartLerp = legs[i].currentTargetPosition;
                        legs[i].targetPosStopLerp = legs[i].desiredTargetPos;
                        legs[i].isOnEdge = true;
                        if (legs[i].lerpCoroutine != null)
                        {
                            StopCoroutine(legs[i].lerpCoroutine);
                            legs[i].isOnEdge = false;
                        }
                        legs[i].lerpCoroutine = StartCoroutine(LerpTargetBetweenPosCoroutine(legs[i], i));

                    }
                    else
                    {
                        // When the new row is higher or the same, the foot steps straight onto the
                        // new target.
                        legs[i].targetPosStartLerp = legs[i].currentTargetPosition;
                        legs[i].targetPosStopLerp = targetPos;
                        legs[i].isOnEdge = true;
                        if (legs[i].lerpCoroutine != null)
                        {
                            StopCoroutine(legs[i].lerpCoroutine);
                            legs[i].isOnEdge = false;
                        }
                        legs[i].lerpCoroutine = StartCoroutine(LerpTargetBetweenPosCoroutine(legs[i], i));
                    }

                }
            }

            // Reached unless an early continue already stored the same value; the next scan
            // compares against it.
            legs[i].desiredTargetPos = targetPos;

        }
    }

    /// <summary>
    /// Advances t from 0 by deltaTime / lerpTime each frame; lerpTime 0.1 at 60 fps gives about
    /// 0.167 per frame, so the step lasts about seven frames. legTargetCurveY adds lift at each t,
    /// and the final assignment lands exactly on the stop point without lift.
    /// </summary>
    public IEnumerator LerpTargetBetweenPosCoroutine(IKLeg leg, int index)
    {
        float currentTime = 0;
        while (currentTime <= 1)
        {
            leg.currentTargetPosition = Vector2.Lerp(leg.targetPosStartLerp, leg.targetPosStopLerp, currentTime);
            leg.currentTargetPosition.y += allData.CurrentData.legTargetCurveY.Evaluate(currentTime);
            currentTime += Time.deltaTime / allData.CurrentData.lerpTime;
            yield return null;
        }
        leg.currentTargetPosition = Vector2.Lerp(leg.targetPosStartLerp, leg.targetPosStopLerp, 1);
        // Clearing these tells Raycast the leg is free for its next step.
        leg.isOnEdge = false;
        leg.lerpCoroutine = null;
    }

    Vector3 currentY;
    /// <summary>
    /// Keeps the controller's x and z and sets y to the feet's mean y plus visualHeight; feet at 2
    /// and 3 with height 1 put the visual at 3.5.
    /// </summary>
    public void AjustVisualBasedOnLeg()
    {
        currentY = controller.transform.position;
        currentY.y = GetAverageTargetPos() + allData.CurrentData.visualHeight;
        visual.transform.position = currentY;
    }

    /// <summary>
    /// Stops running steps, rescans with isInit so targets are found without stepping, and snaps
    /// both feet to them. Leg 1 is moved back by half maxRaycastDistance in world x so the feet
    /// start apart, and the targets are written at once rather than waiting for Update.
    /// </summary>
    public void ResetIK()
    {
        for (var i = 0; i < legs.Count; i++)
        {
            if (legs[i].lerpCoroutine != null)
            {
                StopCoroutine(legs[i].lerpCoroutine);
            }
        }

        Raycast(true);

        legs[0].currentTargetPosition = legs[0].desiredTargetPos;

        legs[1].currentTargetPosition = legs[1].desiredTargetPos;
        legs[1].currentTargetPosition.x -= allData.CurrentData.maxRaycastDistance / 2;

        for (var i = 0; i < legs.Count; i++)
        {
            var currLeg = legs[i];
            currLeg.target.position = currLeg.currentTargetPosition;
        }
    }

    /// <summary>
    /// With no legs this is 0 / 0, which gives NaN.
    /// </summary>
    public float GetAverageTargetPos()
    {
        float pos = 0;
        for (var i = 0; i < legs.Count; i++)
        {
            pos += legs[i].currentTargetPosition.y;
        }
        pos /= legs.Count;
        return pos;
    }
}
