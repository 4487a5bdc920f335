/*
 * Keeps the main camera's viewport inside rectangular world-space frames. Each enabled frame adds
 * itself to a shared static list. CheckViewportInFrame receives the camera's intended move,
 * gathers the frames that overlap the viewport, merges their edges into one bounding box, and
 * rewrites the move so the viewport is pushed back or slowed near any side whose block flag is
 * set. The result of one call feeds the next: the blocked sides are written to MainCamera.Cam's
 * Blocked flags, and static fields keep the previous bounds, frame count and blocked state. When a
 * constraint goes away, DisabledCameraFrameEvent lowers the camera's movement multiplier so the
 * release is eased.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using MagicLib;
using MagicLoading;
using UnityEngine;
using static MagicLib.MagicGlobal;
using static Magic.Chronometry.ChronoCaller;

[ExecuteInEditMode]
public class CameraFrame : CameraRatioDependant
{
    public int priority = -1;
    public float width;
    public float height;
    /// <summary>
    /// When true, a coroutine started in OnEnable recomputes Min and Max once per rendered frame,
    /// so a moving frame's bounds follow its transform.
    /// </summary>
    public bool autoUpdateMinMax;
    /// <summary>
    /// Read only when exactly one frame is active; it then multiplies the edge push distance by
    /// FASTSPEED_RATIO.
    /// </summary>
    public bool fastSpeed;
    /// <summary>
    /// Per-side flags. A side set to false lets the camera pass that edge. When other active frames
    /// block that side, a frame with the flag false is left out of the merged bound on that side.
    /// </summary>
    [SerializeField] private bool blockUp = true;
    [SerializeField] private bool blockDown = true;
    [SerializeField] private bool blockLeft = true;
    [SerializeField] private bool blockRight = true;

    private static readonly Color gizmosColor = new Color(0.9f, 0.5f, 0.6f, 0.5f);
    private static readonly Color disableBlockColor = new Color(1, 1, 1, 0.2f);
    /// <summary>
    /// Every enabled CameraFrame, added in OnEnable and removed in OnDisable; activeFrames narrows
    /// it to the frames that overlap the viewport.
    /// </summary>
    public static readonly List<CameraFrame> enabledFrames = new List<CameraFrame>();

    /// <summary>
    /// Backing list for activeFrames. It is updated in place and returned by reference, so every
    /// caller shares the same instance.
    /// </summary>
    private static List<CameraFrame> lastFrames = new List<CameraFrame>();
    /// <summary>
    /// Scratch lists that CheckViewportInFrame clears and refills on each call instead of
    /// allocating new ones; their contents only mean something during that call.
    /// </summary>
    private static List<CameraFrame> allInferiorMinY = new List<CameraFrame>();
    private static List<CameraFrame> allInferiorMinX = new List<CameraFrame>();
    private static List<CameraFrame> allSupMaxY = new List<CameraFrame>();
    private static List<CameraFrame> allSupMaxX = new List<CameraFrame>();
    /// <summary>
    /// Active frame count from the previous CheckViewportInFrame call, compared with the current
    /// count to detect frames that have just left the viewport.
    /// </summary>
    public static int activeFrameCount;
    /// <summary>
    /// Seconds the viewport has stayed within the merged bounds (with a 1% tolerance); it is reset
    /// to 0 as soon as any edge is outside them.
    /// </summary>
    public static float insideSince;
    /// <summary>
    /// World-unit margin used to decide whether a frame's span on one axis reaches the viewport
    /// sides.
    /// </summary>
    public const float MIN_OFFSET = 2.5f;
    public const float MIN_TIME_INSIDE_FASTSPEED = 0.5f;
    public const float FASTSPEED_RATIO = 4f;
    /// <summary>
    /// Merged bounds from the previous call; any change to them triggers a short movement slowdown.
    /// </summary>
    private static Vector2 lastMin;
    private static Vector2 lastMax;
    private Coroutine updateMinMaxRun;
    /// <summary>
    /// True when the previous call clamped the camera or found it within 5% of a blocking bound.
    /// </summary>
    private static bool lastMoveWasBlocked;
    /// <summary>
    /// Axis on which the camera was last found near a blocking bound.
    /// </summary>
    private static AllMov lastNear;

    /// <summary>
    /// Does this frame block the camera from moving up?
    /// </summary>
    public bool BlockUpChange
    {
        get { return blockUp; }
        set
        {
            // Only in play mode, and only when a block is being released on a frame currently in
            // lastFrames, is the vertical multiplier dropped to 0 with high priority, so the
            // camera eases instead of snapping to the new limit.
            if (Application.isPlaying && blockUp && !value && lastFrames != null && lastFrames.Contains(this))
            {
                DisabledCameraFrameEvent(0f, AllMov.y, true);
            }

            blockUp = value;
        }
    }

    /// <summary>
    /// Does this frame block the camera from moving down?
    /// </summary>
    public bool BlockDownChange
    {
        get { return blockDown; }
        set
        {
            if (Application.isPlaying && blockDown && !value && lastFrames != null && lastFrames.Contains(this))
            {
                DisabledCameraFrameEvent(0f, AllMov.y, true);
            }

            blockDown = value;
        }
    }

    /// <summary>
    /// Does this frame block the camera from moving left?
    /// </summary>
    public bool BlockLeftChange
    {
        get { return blockLeft; }
        set
        {
            // Same release handling as the vertical setters, but it slows the x axis.
            if (Application.isPlaying && blockLeft && !value && lastFrames != null && lastFrames.Contains(this))
            {
                DisabledCameraFrameEvent(0f, AllMov.x, true);
            }

            blockLeft = value;
        }
    }

    /// <summary>
    /// Does this frame block the camera from moving right?
    /// </summary>
    public bool BlockRightChange
    {
        get { return blockRight; }
        set
        {
            if (Application.isPlaying && blockRight && !value && lastFrames != null && lastFrames.Contains(this))
            {
                DisabledCameraFrameEvent(0f, AllMov.x, true);
            }

            blockRight = value;
        }
    }
    /// <summary>
    /// Bottom-left and top-right corners in world space. Only RefreshMinMax writes them, so they go
    /// stale if the transform moves without a refresh.
    /// </summary>
    public Vector2 Min { get; private set; }
    public Vector2 Max { get; private set; }

    /// <summary>
    /// Each read re-filters lastFrames in place. Entries that are no longer enabled or no longer
    /// overlap the viewport are removed; after each RemoveAt, i is stepped back so the element that
    /// shifted into that slot is not skipped. Then every enabled frame that overlaps the viewport
    /// is added through AddUniqueList.
    /// </summary>
    public static List<CameraFrame> activeFrames
    {
        get
        {
            for (int i = 0; i < lastFrames.Count; i++)
            {
                if (!enabledFrames.ContainsCustom(lastFrames[i]))
                {
                    lastFrames.RemoveAt(i);
                    i--;
                    continue;
                }

                if (!lastFrames[i].Collide(MainCamera.Cam.ViewportBottomLeft, MainCamera.Cam.ViewportUpRight))
                {
                    lastFrames.RemoveAt(i);
                    i--;
                }
            }

            for (int i = 0; i < enabledFrames.Count; i++)
            {
                if (enabledFrames[i].Collide(MainCamera.Cam.ViewportBottomLeft, MainCamera.Cam.ViewportUpRight))
                {
                    lastFrames.AddUniqueList(enabledFrames[i]);
                }

            }

            return lastFrames;
        }
    }

    /// <summary>
    /// Returns lastFrames as left by the last activeFrames read, without re-filtering, so it can
    /// hold frames that have since left the viewport.
    /// </summary>
    public static List<CameraFrame> GetLastFrameNoCompute()
    {
        return lastFrames;
    }

    /// <summary>
    /// Reading activeFrames refills lastFrames from enabledFrames after the first clear, so the
    /// second call releases any overlapping frames that were put back.
    /// </summary>
    public static void CleanAll()
    {
        ClearCameraFrameList(lastFrames);
        ClearCameraFrameList(activeFrames);
        ClearCameraFrameList(enabledFrames);
    }

    private static void ClearCameraFrameList(List<CameraFrame> frameList)
    {
        // Any exception during a release is swallowed by the empty catch. The final Clear is then
        // skipped, so the entries from that point on stay in the list.
        try
        {
            // The increment expression i--, i++ leaves i at 0, so each pass handles the first
            // element and then removes it until the list is empty.
            for (int i = 0; i < frameList.Count; i--, i++)
            {
                if (frameList[i] != null)
                {
                    // When the frame sits under a MagicCustomController, the controller is
                    // released (its pooled object when set) instead of the frame's own GameObject.
                    var controller = frameList[i].GetComponentInParent<MagicCustomController>();
                    if (controller)
                    {
                        if (controller.pooled != null)
                            PoolManager.Release(controller.pooled, true,true);
                        else
                            PoolManager.Release(controller.gameObject, true);
                    }
                    else
                    {
                        if (frameList[i] != null)
                            PoolManager.Release(frameList[i].gameObject, true);
                    }
                }

                frameList.RemoveAt(i);
            }

            frameList.Clear();
        }
        catch
        {
        }
    }

    #region  Check if area is in camera frame instruments

    /// <summary>
    /// Maps the camera's Blocked flags to an axis to slow. With noBlockMeaBoth true it returns both
    /// when all four flags are clear; otherwise y when left and right are clear, x when up and down
    /// are clear, and None when neither pair is clear. With false it returns x if either horizontal
    /// flag is set, otherwise y if either vertical flag is set, otherwise both.
    /// </summary>
    private static AllMov GetLastBlockedType(bool noBlockMeaBoth = true)
    {
        var typeToCome = noBlockMeaBoth ? AllMov.None : AllMov.both;
        if (noBlockMeaBoth)
        {
            if (!MainCamera.Cam.BlockedLeft && !MainCamera.Cam.BlockedRight)
                typeToCome = AllMov.y;
            else if (!MainCamera.Cam.BlockedUp && !MainCamera.Cam.BlockedDown)
                typeToCome = AllMov.x;
            if (!MainCamera.Cam.BlockedLeft && !MainCamera.Cam.BlockedRight && !MainCamera.Cam.BlockedUp && !MainCamera.Cam.BlockedDown)
                typeToCome = AllMov.both;
        }
        else
        {
            if (MainCamera.Cam.BlockedLeft || MainCamera.Cam.BlockedRight)
                typeToCome = AllMov.x;
            else if (MainCamera.Cam.BlockedUp || MainCamera.Cam.BlockedDown)
                typeToCome = AllMov.y;
        }
        return typeToCome;
    }
    /// <summary>
    /// True when none of the camera's four Blocked flags is set, meaning the previous call left the
    /// camera unconstrained.
    /// </summary>
    public static bool NoLastBlocked()
    {
        return !MainCamera.Cam.BlockedLeft && !MainCamera.Cam.BlockedRight && !MainCamera.Cam.BlockedUp && !MainCamera.Cam.BlockedDown;
    }
    public static bool AllBlocked()
    {
        return MainCamera.Cam.BlockedLeft && MainCamera.Cam.BlockedRight && MainCamera.Cam.BlockedUp && MainCamera.Cam.BlockedDown;
    }

    /// <summary>
    /// Returns the camera's intended displacement adjusted for this update: x and y are clamped or
    /// eased toward the merged bounds, and z (zoom) is zeroed when the bounds are too narrow. It
    /// also writes the camera's Blocked and CanDezoom flags and the static history fields.
    /// insideSince grows by Time.deltaTime on every call, so calling this more than once per update
    /// advances that timer faster.
    /// </summary>
    public static Vector3 CheckViewportInFrame(Vector3 nextMove)
    {
        // Film mode, or a cinematic whose data disallows frames, returns the move unchanged and
        // leaves every history field untouched.
        if (MainCamera.Cam.FilmMode || (CinematicManager.isInCinematic && !ClassicPlayerCamera.singleton.allData.CurrentData.allowCameraFrameDuringCine))
            return nextMove;

        // Reading the property refreshes lastFrames. From here on the local variable shadows the
        // static property.
        var activeFrames = CameraFrame.activeFrames;

        var viewportBottomLeft = MainCamera.Cam.ViewportBottomLeft;
        var viewportUpRight = MainCamera.Cam.ViewportUpRight;
        var viewPortSize = MainCamera.Cam.ViewportSize;
        var cameraComp = MainCamera.Cam.CameraCompPlayground;
        // Without the gameplay camera component nothing can be projected, so the move passes
        // through; activeFrames has already been refreshed at this point.
        if (!cameraComp)
            return nextMove;
        float currentMaxSpeed = 1f;
        bool supBlocked = false;
        bool infBlocked = false;
        bool leftBlocked = false;
        bool rightBlocked = false;
        // Bounds start unbounded, so a side that no frame blocks can never clamp.
        Vector2 minVec = new Vector2(float.MinValue, float.MinValue);
        Vector2 maxVec = new Vector2(float.MaxValue, float.MaxValue);
        // With several frames, each side's bound is the extreme over the frames that block that
        // side. If no frame blocks a side, all frames are used for it but its blocked flag stays
        // false. Example: frames spanning x 0..20 and 15..40 that both block left and right give
        // minVec.x 0 and maxVec.x 40, so the camera may move across both.
        if (activeFrames.Count > 1)
        {

            //using overloads is slower than copy pasta
            //because GC allocations suck
            allInferiorMinY.Clear();
            foreach (var activeFrame in activeFrames)
                if (activeFrame.blockDown)
                    allInferiorMinY.Add(activeFrame);
            // A side counts as blocked as soon as any active frame blocks it.
            infBlocked = allInferiorMinY.Count > 0;
            if (allInferiorMinY.Count <= 0)
            {
                foreach (var activeFrame in activeFrames)
                    allInferiorMinY.Add(activeFrame);
            }

            allInferiorMinX.Clear();
            foreach (var activeFrame in activeFrames)
                if (activeFrame.blockLeft)
                    allInferiorMinX.Add(activeFrame);
            leftBlocked = allInferiorMinX.Count > 0;
            if (allInferiorMinX.Count <= 0)
            {
                foreach (var activeFrame in activeFrames)
                    allInferiorMinX.Add(activeFrame);
            }

            allSupMaxY.Clear();
            foreach (var activeFrame in activeFrames)
                if (activeFrame.blockUp)
                    allSupMaxY.Add(activeFrame);
            supBlocked = allSupMaxY.Count > 0;
            if (allSupMaxY.Count <= 0)
            {
                foreach (var activeFrame in activeFrames)
                    allSupMaxY.Add(activeFrame);

            }

            allSupMaxX.Clear();
            foreach (var activeFrame in activeFrames)
                if (activeFrame.blockRight)
                    allSupMaxX.Add(activeFrame);
            rightBlocked = allSupMaxX.Count > 0;
            if (allSupMaxX.Count <= 0)
            {
                foreach (var activeFrame in activeFrames)
                    allSupMaxX.Add(activeFrame);

            }


            minVec = new Vector2(allInferiorMinX.MinCustom(fr => fr.Min.x), allInferiorMinY.MinCustom(fr => fr.Min.y));
            maxVec = new Vector2(allSupMaxX.MaxCustom(fr => fr.Max.x), allSupMaxY.MaxCustom(fr => fr.Max.y));




            // A frame whose horizontal span reaches past, or to within MIN_OFFSET of, a viewport
            // side folds its blocking vertical edges into the bounds. The same applies with the
            // axes swapped.
            foreach (var frame in activeFrames)
            {
                if (viewportBottomLeft.x + MIN_OFFSET > frame.Min.x || viewportUpRight.x < frame.Max.x + MIN_OFFSET)
                {
                    if (frame.blockDown)
                    {
                        infBlocked = true;
                        minVec.y = Mathf.Min(minVec.y, frame.Min.y);
                    }

                    if (frame.blockUp)
                    {
                        maxVec.y = Mathf.Max(maxVec.y, frame.Max.y);
                        supBlocked = true;
                    }

                }

                if (viewportBottomLeft.y + MIN_OFFSET > frame.Min.y || viewportUpRight.y < frame.Max.y + MIN_OFFSET)
                {
                    if (frame.blockLeft)
                    {
                        minVec.x = Mathf.Min(minVec.x, frame.Min.x);
                        leftBlocked = true;
                    }

                    if (frame.blockRight)
                    {

                        maxVec.x = Mathf.Max(maxVec.x, frame.Max.x);
                        rightBlocked = true;
                    }
                }
            }
        }
        else if (activeFrames.Count > 0)
        {
            supBlocked = activeFrames.FirstCustom().blockUp;
            infBlocked = activeFrames.FirstCustom().blockDown;
            leftBlocked = activeFrames.FirstCustom().blockLeft;
            rightBlocked = activeFrames.FirstCustom().blockRight;
            minVec = activeFrames.FirstCustom().Min;
            maxVec = activeFrames.FirstCustom().Max;

            currentMaxSpeed = activeFrames.FirstCustom().fastSpeed ? FASTSPEED_RATIO : 1f;
        }

       
        // leftRightWasBlocked means the last overlapping frame has just left while the camera was
        // blocked. addtionalBlock means fewer frames overlap than on the previous call while some
        // Blocked flag is still set.
        var leftRightWasBlocked = activeFrames.Count == 0 && activeFrameCount != 0 && lastMoveWasBlocked;
        var addtionalBlock =  lastMoveWasBlocked &&  activeFrames.Count < activeFrameCount && activeFrameCount != 0 && !NoLastBlocked();
        
        
        if (leftRightWasBlocked || addtionalBlock)
        {
            // The camera is slowed only when a side it was held on is no longer blocked by any
            // current frame, or when all frames have left, so it eases away from the released edge
            // instead of jumping.
            if ((MainCamera.Cam.BlockedRight && !rightBlocked) ||
                (MainCamera.Cam.BlockedLeft && !leftBlocked) ||
                (MainCamera.Cam.BlockedUp && !supBlocked) ||
                (MainCamera.Cam.BlockedDown && !infBlocked) || 
                leftRightWasBlocked
            )
            {
                var last = GetLastBlockedType();
                if (NoLastBlocked())
                    last = last == AllMov.None ? lastNear : last;
                // The chosen axis has its multiplier dropped to 0.1 and its displacement scaled by
                // 0.1 in the same update; for example, an x move of 0.5 becomes 0.05.
                DisabledCameraFrameEvent(0.1f, last);
                switch (last)
                {
                    case AllMov.None:
                        break;
                    case AllMov.x:
                        nextMove.x *= 0.1f;
                        break;
                    case AllMov.y:
                        nextMove.y *= 0.1f;
                        break;
                    case AllMov.both:
                        nextMove *= 0.1f;
                        break;
                }
           }
        }

        // The count is stored before the early return below, so the next call always compares
        // against this update's count.
        activeFrameCount = activeFrames.Count;

        // No frame overlaps the viewport, so every constraint is lifted and zooming out is allowed
        // again.
        if (activeFrameCount == 0)
        {
            MainCamera.Cam.CanDezoom = true;
            MainCamera.Cam.BlockedLeft = false;
            MainCamera.Cam.BlockedRight = false;
            MainCamera.Cam.BlockedUp = false;
            MainCamera.Cam.BlockedDown = false;
            return nextMove;
        }

        lastMoveWasBlocked = false;


        // Viewport corners in world space. Passing -z as the distance projects them onto the z = 0
        // plane when the camera sits at negative z.
        var bottomLeft = cameraComp.ViewportToWorldPoint(new Vector3(0f, 0f, -cameraComp.transform.position.z));
        var upRight = cameraComp.ViewportToWorldPoint(new Vector3(1, 1, -cameraComp.transform.position.z));

        // These are the current corners, so the edge tests below use the present position, not the
        // position after nextMove.
        var nextMovePosBottomLeft = bottomLeft;
        var nextMovePosUpRight = upRight;


        // The merged box is at most 1% wider than the viewport, both sides block, and the global
        // option is on. Example: a 20-wide viewport and bounds 0..20.1 give 20.2 >= 20.1, so
        // tooLarge is true. Horizontal motion is then replaced by steering, and zooming out is
        // disabled.
        var tooLarge = (SingletonScriptableObject<CameraGlobalParameters>.Instance.cameraFrameSpeedTooLargeRatio && viewPortSize.x * 1.01f >= maxVec.x - minVec.x) && rightBlocked && leftBlocked;
        var tooLargeSup = (SingletonScriptableObject<CameraGlobalParameters>.Instance.cameraFrameSpeedTooLargeRatio && viewPortSize.y * 1.01f >= maxVec.y - minVec.y) && supBlocked && infBlocked;


        // z is the zoom component; zeroing it stops zooming while the viewport does not fit.
        if (tooLarge || tooLargeSup)
        {
            nextMove.z = 0f;
            MainCamera.Cam.CanDezoom = false;
            lastMoveWasBlocked = true;
        }
        else
        {
            MainCamera.Cam.CanDezoom = true;
        }


        // True when the current viewport edge is at or past the merged bound on a side that
        // blocks.
        var blockedRightMax = nextMovePosUpRight.x >= maxVec.x && rightBlocked;
        var blockedLeftMax = nextMovePosBottomLeft.x <= minVec.x && leftBlocked;

        var blockedUpMax = nextMovePosUpRight.y >= maxVec.y && supBlocked;
        var blockedDownMax = nextMovePosBottomLeft.y <= minVec.y && infBlocked;

        bool shouldZoom = false;
        float tempDist = 0f;
        bool ratioSpeedIsTooLow = false;

        // The viewport counts as inside when each edge is inside its bound or within 1% of the
        // viewport size of it. This sets ratioSpeedIsTooLow, which later prevents the forced zoom.
        if ((Mathf.Abs(MainCamera.Cam.ViewportBottomLeft.x - minVec.x) < 0.01f * MainCamera.Cam.ViewportSize.x || MainCamera.Cam.ViewportBottomLeft.x > minVec.x) &&
            (Mathf.Abs(MainCamera.Cam.ViewportBottomRight.x - maxVec.x) < 0.01f * MainCamera.Cam.ViewportSize.x || MainCamera.Cam.ViewportBottomRight.x < maxVec.x) &&
            (Mathf.Abs(MainCamera.Cam.ViewportBottomLeft.y - minVec.y) < 0.01f * MainCamera.Cam.ViewportSize.y || MainCamera.Cam.ViewportBottomLeft.y > minVec.y) &&
            (Mathf.Abs(MainCamera.Cam.ViewportUpLeft.y - maxVec.y) < 0.01f * MainCamera.Cam.ViewportSize.y || MainCamera.Cam.ViewportUpLeft.y < maxVec.y))
        {
            ratioSpeedIsTooLow = true;
            insideSince += Time.deltaTime;
        }
        else
        {
            insideSince = 0f;
        }

        // After more than MIN_TIME_INSIDE_FASTSPEED seconds inside, cameraFrameSpeedWhenInside
        // replaces cameraFrameSpeed. The resulting tempDist, times currentMaxSpeed, is used below
        // as the SmoothStep factor, and SmoothStep clamps it to 0..1.
        if (insideSince > MIN_TIME_INSIDE_FASTSPEED)
        {
            tempDist = Time.deltaTime * SingletonScriptableObject<CameraGlobalParameters>.Instance.cameraFrameSpeedWhenInside;
        }
        else
        {
            tempDist = Time.deltaTime * SingletonScriptableObject<CameraGlobalParameters>.Instance.cameraFrameSpeed;
            
        }

        tempDist *= currentMaxSpeed;


        #region RightLeft edge

        if (tooLarge)
        {
            // dif is a SmoothStep fraction of the gap between the right viewport edge and maxVec,
            // and nextMove.x becomes dif whatever direction was requested.
            var dif = Mathf.SmoothStep(0, maxVec.x - upRight.x, SingletonScriptableObject<CameraGlobalParameters>.Instance.cameraFrameTooLargeRatioSpeedMultiplier * Time.deltaTime * SingletonScriptableObject<CameraGlobalParameters>.Instance.cameraFrameSpeed);
            var sign = Mathf.Sign(nextMove.x);
            var sign2 = Mathf.Sign(dif);

            if (sign == sign2)
            {
                nextMove.x = dif;
            }
            else
            {
                nextMove.x = dif;
            }

            // A zoom step is requested only when the viewport is not already within the bounds.
            if (!ratioSpeedIsTooLow)
            {
                shouldZoom = true;
            }

            MainCamera.Cam.CanDezoom = false;
            MainCamera.Cam.BlockedLeft = true;
            MainCamera.Cam.BlockedRight = true;
        }
        else if (blockedRightMax && blockedLeftMax)
        {
            // The viewport touches both horizontal bounds at once, so horizontal motion is
            // cancelled and both sides are marked blocked.
            nextMove.x = 0;
            if (!ratioSpeedIsTooLow)
            {
                shouldZoom = true;
            }

            MainCamera.Cam.CanDezoom = false;
            MainCamera.Cam.BlockedLeft = true;
            MainCamera.Cam.BlockedRight = true;
            lastMoveWasBlocked = true;
        }
        else
        {
            // Leaving a two-sided horizontal clamp slows x to 10% and drops its multiplier, so the
            // release is gradual.
            if (MainCamera.Cam.BlockedLeft && MainCamera.Cam.BlockedRight)
            {
                DisabledCameraFrameEvent(0.1f, AllMov.x);
                nextMove.x *= 0.1f;
            }

            // When the right edge is at or past maxVec, dif is a negative fraction of the
            // overshoot and pulls the camera left. A leftward request survives only if it moves
            // further left than dif; any rightward request becomes dif. Example: an overshoot of 2
            // with tempDist 0.1 gives SmoothStep(0, -2, 0.1) = -0.056.
            if (blockedRightMax) // right
            {
                MainCamera.Cam.BlockedRight = true;
                MainCamera.Cam.BlockedLeft = false;
                var dif = Mathf.SmoothStep(0, maxVec.x - upRight.x, tempDist);
                if (nextMove.x <= 0f)
                {
                    nextMove.x = Mathf.Min(nextMove.x, dif);
                }
                else
                {
                    nextMove.x = dif;
                }

                lastMoveWasBlocked = true;
            }
            else if (blockedLeftMax) // left
            {
                // Mirror of the right case: dif1 is positive, and only a rightward move larger
                // than it is kept.
                var dif1 = Mathf.SmoothStep(0, minVec.x - bottomLeft.x, tempDist);
                if (nextMove.x >= 0f)
                {
                    nextMove.x = Mathf.Max(nextMove.x, dif1);
                }
                else
                {
                    nextMove.x = dif1;
                }



                MainCamera.Cam.BlockedLeft = true;
                MainCamera.Cam.BlockedRight = false;

                lastMoveWasBlocked = true;
            }
            else
            {
                // Neither bound is touched, so the horizontal Blocked flags are cleared and the
                // next call will not treat x as clamped.
                MainCamera.Cam.BlockedRight = false;
                MainCamera.Cam.BlockedLeft = false;
            }
        }

        #endregion

        #region SupInf edge

        // Vertical counterpart of tooLarge: dif pulls the top viewport edge toward maxVec.y, and
        // it replaces the requested y move.
        if (tooLargeSup)
        {
            var dif = Mathf.SmoothStep(0, maxVec.y - upRight.y, SingletonScriptableObject<CameraGlobalParameters>.Instance.cameraFrameTooLargeRatioSpeedMultiplier * Time.deltaTime * SingletonScriptableObject<CameraGlobalParameters>.Instance.cameraFrameSpeed);

            if (Mathf.Sign(nextMove.y) == Mathf.Sign(dif))
            {
                nextMove.y = dif;
            }
            else
            {
                nextMove.y = dif;
            }

            if (!ratioSpeedIsTooLow)
            {
                shouldZoom = true;
            }

            MainCamera.Cam.CanDezoom = false;
            MainCamera.Cam.BlockedUp = true;
            MainCamera.Cam.BlockedDown = true;
            lastMoveWasBlocked = true;
        }
        else if (blockedUpMax && blockedDownMax)
        {
            // Both vertical bounds are touched at once, so vertical motion is cancelled.
            nextMove.y = 0;
            if (!ratioSpeedIsTooLow)
            {
                shouldZoom = true;
            }

            MainCamera.Cam.CanDezoom = false;
            MainCamera.Cam.BlockedUp = true;
            MainCamera.Cam.BlockedDown = true;
            lastMoveWasBlocked = true;
        }
        else
        {
            // Leaving a two-sided vertical clamp slows y to 10% before the one-sided checks run.
            if (MainCamera.Cam.BlockedUp && MainCamera.Cam.BlockedDown)
            {
                DisabledCameraFrameEvent(0.1f, AllMov.y);
                nextMove.y *= 0.1f;
            }

            if (blockedUpMax) // up
            {
                // Same rule as the right edge. Here the comparison with 0 is strict, so a zero y
                // request is replaced by dif.
                var dif = Mathf.SmoothStep(0, maxVec.y - upRight.y, tempDist);

                if (nextMove.y < 0f)
                {
                    nextMove.y = Mathf.Min(nextMove.y, dif);
                }
                else
                {
                    nextMove.y = dif;
                }

                MainCamera.Cam.BlockedUp = true;
                MainCamera.Cam.BlockedDown = false;

                lastMoveWasBlocked = true;
            }
            else if (blockedDownMax) // down
            {
                // Mirror of the top case: dif is positive and pushes the viewport up toward
                // minVec.y.
                var dif = Mathf.SmoothStep(0, minVec.y - bottomLeft.y, tempDist);

                if (nextMove.y > 0f)
                {
                    nextMove.y = Mathf.Max(nextMove.y, dif);
                }
                else
                {
                    nextMove.y = dif;
                }

                MainCamera.Cam.BlockedDown = true;
                MainCamera.Cam.BlockedUp = false;

                lastMoveWasBlocked = true;
            }
            else
            {
                MainCamera.Cam.BlockedUp = false;
                MainCamera.Cam.BlockedDown = false;
            }
        }

        #endregion

        // Near a blocking side, motion toward it is eased: the move is scaled by the remaining
        // gap, divided by the viewport size and by cameraFrameStartSmoothingRatio, clamped to
        // 0..1. Example: a gap of 1 with a 20-wide viewport and a ratio of 0.25 gives 1/20/0.25 =
        // 0.2, so the move is cut to 20%.
        if (nextMove.sqrMagnitude > 0f)
        {
            // don't do it in tooLarge horizontally
            if (!tooLarge)
            {
                if (nextMove.x > 0f && rightBlocked || nextMove.x < 0f && leftBlocked)
                {
                    float xMul = Mathf.Clamp((nextMove.x > 0f ? Mathf.Abs(maxVec.x - upRight.x) : Mathf.Abs(minVec.x - bottomLeft.x)) / viewPortSize.x / SingletonScriptableObject<CameraGlobalParameters>.Instance.cameraFrameStartSmoothingRatio, 0f, 1f);
                    nextMove.x *= xMul;
                }
            }
            //don't do it in tooLarge vertically

            if (!tooLargeSup)
            {
                if (nextMove.y > 0f && supBlocked || nextMove.y < 0f && infBlocked)
                {
                    float yMul = Mathf.Clamp((nextMove.y > 0f ? Mathf.Abs(maxVec.y - upRight.y) : Mathf.Abs(minVec.y - bottomLeft.y)) / viewPortSize.y / SingletonScriptableObject<CameraGlobalParameters>.Instance.cameraFrameStartSmoothingRatio, 0f, 1f);
                    nextMove.y *= yMul;
                }
            }
        }

        // Even without a clamp, being within 5% of the viewport size of a blocking bound marks the
        // move as blocked. lastNear records the axis: y when only vertical bounds are near, x when
        // only horizontal ones are, otherwise both.
        if (!lastMoveWasBlocked)
        {
            bool nearMaxX = rightBlocked && Mathf.Abs(nextMovePosUpRight.x - maxVec.x) < viewPortSize.x * 0.05f;
            bool nearMinX = leftBlocked && Mathf.Abs(nextMovePosBottomLeft.x - minVec.x) < viewPortSize.x * 0.05f;

            bool nearMaxy = supBlocked && Mathf.Abs(nextMovePosUpRight.y - maxVec.y) < viewPortSize.y * 0.05f;
            bool nearMiny = infBlocked && Mathf.Abs(nextMovePosBottomLeft.y - minVec.y) < viewPortSize.y * 0.05f;

            if (nearMaxX || nearMinX || nearMaxy || nearMiny)
            {
                lastMoveWasBlocked = true;
                lastNear = AllMov.both;
                if (!nearMaxX && !nearMinX)
                {
                    lastNear = AllMov.y;
                }
                else if (!nearMaxy && !nearMiny)
                {
                    lastNear = AllMov.x;
                }

                if (!nearMaxX && !nearMinX && !nearMaxy && !nearMiny)
                {
                    lastNear = AllMov.both;
                }
            }
        }

        // Forced zoom runs only when a clamp requested it, the global option allows it and no
        // cinematic is running.
        if (SingletonScriptableObject<CameraGlobalParameters>.Instance.allowCameraFrameZoom && shouldZoom && !CinematicManager.isInCinematic)
        {
            // time1 reduces to 10 / |normalZValue| clamped to 0..1; for example, a normalZValue of
            // -20 gives 0.5. GetZNextMove is given the current handler z and that z plus 10.
            var time1 = Mathf.Clamp(Mathf.Abs(MainCamera.Cam.GetCameraZoomHandlerLocalPosition().z + 10f - MainCamera.Cam.GetCameraZoomHandlerLocalPosition().z) / Mathf.Abs(SingletonScriptableObject<CameraGlobalParameters>.Instance.normalZValue), 0f, 1f);
            MainCamera.Cam.SetCameraFrameZoomLocalPosition(MainCamera.Cam.GetCameraZoomHandlerLocalPosition() + Vector3.forward *
                                                           MainCamera.Cam.GetZNextMove(MainCamera.Cam.GetCameraZoomHandlerLocalPosition().z,
                                                               MainCamera.Cam.GetCameraZoomHandlerLocalPosition().z + 10f,
                                                               0.02f * SingletonScriptableObject<CameraGlobalParameters>.Instance.cameraFrameZoomSpeed, time1));
        }

        // Any change in the merged bounds, such as a frame entering the viewport, briefly slows
        // the axis picked from the Blocked flags, so the camera eases into the new limits.
        if (minVec != lastMin || maxVec != lastMax)
        {
            DisabledCameraFrameEvent(0.1f, GetLastBlockedType(false));
        }

        // Saved for the next call's change test, and only on this path; the early returns leave
        // the previous values.
        lastMin = minVec;
        lastMax = maxVec;
        return nextMove;
    }

    #endregion

    #region Mono behaviour

    /// <summary>
    /// base.Awake may deactivate the GameObject when the current screen ratio is not supported; the
    /// bounds are computed either way.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        RefreshMinMax();
    }

    /// <summary>
    /// There is no duplicate check, so the list stays correct only because OnDisable removes what
    /// OnEnable adds. Any previous coroutine is stopped before a new one starts, so at most one
    /// refresh loop runs.
    /// </summary>
    public void OnEnable()
    {
        enabledFrames.Add(this);
        if (autoUpdateMinMax && updateMinMaxRun != null)
        {
            StopCoroutine(updateMinMaxRun);
            updateMinMaxRun = null;
        }

        if (autoUpdateMinMax)
        {
            updateMinMaxRun = StartCoroutine(UpdateMinMax());
        }

        RefreshMinMax();
    }

    private void Start()
    {
        RefreshMinMax();
    }

    /// <summary>
    /// If this frame was among the last active frames, the movement multiplier on the axis picked
    /// from the Blocked flags is dropped to 0 before removal, so the camera does not jump past the
    /// vanished edge.
    /// </summary>
    public void OnDisable()
    {
        if (lastFrames != null && lastFrames.Contains(this))
        {
            DisabledCameraFrameEvent(0f, GetLastBlockedType());
        }

        enabledFrames.Remove(this);
        if (autoUpdateMinMax && updateMinMaxRun != null)
        {
            StopCoroutine(updateMinMaxRun);
            updateMinMaxRun = null;
        }

        RefreshMinMax();
    }

    /// <summary>
    /// Refreshes once per rendered frame until OnDisable stops it.
    /// </summary>
    private IEnumerator UpdateMinMax()
    {
        while (true)
        {
            RefreshMinMax();
            yield return null;
        }
    }

    #endregion

    #region Check frame collision

    /// <summary>
    /// Checks if this camera frame contains the point.
    /// </summary>
    /// <param name="point">
    /// Point.
    /// </param>
    /// <returns>
    /// If it contains true, otherwise false.
    /// </returns>
    public bool Contains(Vector2 point)
    {
        // All four edges are inclusive, and the test uses the cached Min and Max.
        return point.x >= Min.x && point.x <= Max.x && point.y >= Min.y && point.y <= Max.y;
    }


    /// <summary>
    /// Checks if this camera frame collide with the other zone.
    /// </summary>
    /// <param name="min">
    /// Min point.
    /// </param>
    /// <param name="max">
    /// Max point.
    /// </param>
    /// <returns>
    /// If it collides true, otherwise false.
    /// </returns>
    public bool Collide(Vector2 min, Vector2 max)
    {
        // Axis-aligned overlap test; rectangles that only touch along an edge count as colliding.
        return max.x >= Min.x && min.x <= Max.x && max.y >= Min.y && min.y <= Max.y;
    }

    /// <summary>
    /// Checks if this camera frame collides with a collider.
    /// </summary>
    /// <param name="collider">
    /// Player collider.
    /// </param>
    /// <returns>
    /// If it collides true, otherwise false.
    /// </returns>
    public bool Collide(BoxCollider2D collider)
    {
        if (collider != null)
        {
            // The collider's 3D bounds are converted to Vector2, which drops z.
            return Collide(collider.bounds.min, collider.bounds.max);
        }

        return false;
    }

    /// <summary>
    /// Checks if the line intersects with the circle..
    /// </summary>
    /// <param name="col">
    /// Circle position and radius.
    /// </param>
    /// <param name="A">
    /// The first point of the line.
    /// </param>
    /// <param name="B">
    /// The second point of the line.
    /// </param>
    /// <returns>
    /// If it intersect true, otherwise false.
    /// </returns>
    public bool IntersectCircle(CircleCollider2D col, Vector2 A, Vector2 B)
    {
        // t is the distance from A along A→B to the foot of the perpendicular from the circle
        // centre. A hit needs that foot to lie within the segment and within radius. Example: A
        // (0,0), B (10,0), centre (5,1) and radius 2 give t 5 and distance 1, so the result is
        // true.
        Vector2 BA = B - A;
        float t = Vector2.Dot((col.offset + (Vector2) col.transform.position) - A, BA.normalized);
        Vector2 directionFromLine = (BA.normalized * t + A) - (col.offset + (Vector2) col.transform.position);

        return directionFromLine.magnitude <= col.radius && t >= 0 && t <= BA.magnitude;
    }

    /// <summary>
    /// Checks if this camera frame collides with a circle collider.
    /// </summary>
    /// <param name="collider">
    /// Circle position and radius.
    /// </param>
    /// <returns>
    /// If it collides true, otherwise false.
    /// </returns>
    public bool Collide(CircleCollider2D collider)
    {
        if (collider == null)
            return false;
        Vector2 min = this.Min;
        Vector2 max = this.Max;
        Vector2 XY = new Vector2(max.x, min.y);
        Vector2 YX = new Vector2(min.x, max.y);
        // True if the circle centre lies inside the frame or any edge crosses the circle: top (YX
        // to max), right (max to XY), bottom (XY to min) and left (min to YX).
        return Contains(collider.offset + (Vector2) collider.transform.position) || IntersectCircle(collider, YX, max) ||
               IntersectCircle(collider, max, XY) || IntersectCircle(collider, XY, min) || IntersectCircle(collider, min, YX);
    }

    /// <summary>
    /// The box is centred on the transform; rotation and scale are ignored. Example: position
    /// (10,4), width 6 and height 2 give Min (7,3) and Max (13,5).
    /// </summary>
    private void RefreshMinMax()
    {
        Min = new Vector2(transform.position.x - width * 0.5f,
            transform.position.y - height * 0.5f);

        Max = new Vector2(transform.position.x + width * 0.5f,
            transform.position.y + height * 0.5f);
    }

    /// <summary>
    /// Refreshes this camera frame minimum and maximum coordinates based on the position, width and height.
    /// </summary>
    public void RefreshCameraFrame()
    {
        RefreshMinMax();
    }

    #endregion

    #region Static Frame

    /// <summary>
    /// Passes startSpeed, a target of 1 and cameraFrameFadeOutTime to ChangeAllMovementMultiplier
    /// for the given axis. Nothing happens for None, or when the current multiplier is already
    /// below startSpeed, so a deeper slowdown in progress is not overridden.
    /// </summary>
    private static void DisabledCameraFrameEvent(float startSpeed = 0f, AllMov type = AllMov.both, bool highPrio = false)
    {
        if (type != AllMov.None && MainCamera.Cam.GetAllMovementMultiplier(type) >= startSpeed)
        {
            MainCamera.Cam.ChangeAllMovementMultiplier(startSpeed, 1f, SingletonScriptableObject<CameraGlobalParameters>.Instance.cameraFrameFadeOutTime, type, highPrio);
        }
    }

    #endregion
}
