/*
 * Draws a beam from each LineRenderer in startTransform to the target transform. When a
 * ProjectileBehavior is linked, each physics step MoveLaser casts a ray along its direction and
 * puts the target at the first accepted hit or at full range. If either end moved, UpdateLaser
 * stretches the lines, the box collider and the scaled transforms and turns them toward the
 * target. Settings come from the LaserData picked by the current flags. A hit reported by the
 * FightCollider freezes the beam for a while, and the beam's path can be held as temporary grid
 * occupation, which is released on disable.
 */
using System.Collections.Generic;
using Magic.Helpers;


using UnityEngine;
using UnityEngine.Events;
using Magic.RoomEditor;
using Magic.Sound;
using Sirenix.OdinInspector;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Visual;


//trace un laser, actualise sa taille en changeant de la longueur du rayon
public class AdaptLaser : MagicBehavior, IFlagable
{

    /// <summary>
    /// Concrete serializable subclasses close the generic flag-to-data types over LaserData so they
    /// can be serialized as fields.
    /// </summary>
    [System.Serializable]
    public class AdaptLaserCouple : FlagDataCouple<LaserData>
    {

    }



    [System.Serializable]
    public class AdaptLaserFlagToData : FlagToDataList<LaserData, AdaptLaserCouple>
    {

    }

    /// <summary>
    /// Holds one LaserData per flag set; every method reads CurrentData, which SetThisFlags
    /// refreshes.
    /// </summary>
    public AdaptLaserFlagToData allData = new AdaptLaserFlagToData();

    /// <summary>
    /// Only the first line gives the ray origin in MoveLaser, but every line is stretched and
    /// rotated in UpdateLaser.
    /// </summary>
    public LineRenderer[] startTransform = default;
    /// <summary>
    /// Scales maxDistance both for the ray length and for the end point used when nothing is hit:
    /// 10 × 0.5 gives a 5-unit beam.
    /// </summary>
    public float SizeLimitationRatio { get; set; } = 1.0f;
    [System.Serializable]
    public class TransformAndScale
    {
        public Transform transform;
        public float xFactorScale;
    }
    public TransformAndScale[] updatedTransform = default;
    public Transform target = default;
    public BoxCollider2D laserCollider = default;

    public ProjectileBehavior proj = default;
    public FightCollider fightC = default;
    public RoomChangeDetector roomC = default;
    /// <summary>
    /// Counts UpdateLaser calls since the last enable, checked against maxUpdates.
    /// </summary>
    private int updatesSinceLastOnEnable = 0;

    public Vector2 Direction { get; set; }

    /// <summary>
    /// Receives the raycast results; the 3 is only an initial capacity.
    /// </summary>
    private List<RaycastHit2D> allHits = new List<RaycastHit2D>(3);

    /// <summary>
    /// Seconds left during which MoveLaser skips the raycast after a hit.
    /// </summary>
    private float noUpdateTime = 0.0f;

    /// <summary>
    /// End points from the previous MoveLaser pass, used to skip UpdateLaser when nothing moved and
    /// to size the occupation box.
    /// </summary>
    private Vector2 lastStartPos;
    private Vector2 lastTargetPos;

    private float lastOccupationUpdate = 0.0f;


    /// <summary>
    /// Occupation entries registered by this laser, released before each new registration and on
    /// disable.
    /// </summary>
    private List<TemporaryGridOccupationManager.TemporaryGridOccupationData> lastRegisteredOccupation = new List<TemporaryGridOccupationManager.TemporaryGridOccupationData>();

    ContactFilter2D filter;
    /// <summary>
    /// The filter is built once here, but its layer mask is copied in OnEnable, so a later flag
    /// change reaches the mask only on the next enable.
    /// </summary>
    public void Awake()
    {
        allHits.Clear();
        filter = new ContactFilter2D();
        filter.useLayerMask = true;
    }





    /// <summary>
    /// Collapses every line that has points to zero length and then to no points, which hides the
    /// beam until UpdateLaser sets two points again.
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < startTransform.Length; i++)
        {
            if (startTransform[i].positionCount > 0)
            {
                startTransform[i].SetPosition(0, Vector3.zero);
                startTransform[i].SetPosition(1, Vector3.zero);
                startTransform[i].positionCount = 0;
            }
        }
    }








    /// <summary>
    /// Resets the beam for a new use. The collider gets the laserSize width and zero height. Line
    /// widths are scaled by this object's x lossy scale, so 0.5 at scale 2 gives 1. The counters
    /// and freeze timer are cleared, full alpha is forced and the hit callback is subscribed.
    /// </summary>
    public void OnEnable()
    {
        if (laserCollider)
        {
            laserCollider.size = new Vector2(allData.CurrentData.laserSize, 0.0f);
        }
        for (int i = 0; i < startTransform.Length; i++)
        {
            startTransform[i].startWidth = allData.CurrentData.laserSize * transform.lossyScale.x;
            startTransform[i].endWidth = allData.CurrentData.laserSize * transform.lossyScale.x;
        }
        updatesSinceLastOnEnable = 0;
        noUpdateTime = 0.0f;
        lastOccupationUpdate = 0.0f;
        SetGoodColor(false);
        if (fightC)
        {
            fightC.OnHitSomething += NoMoveAfterHit;
        }

        filter.layerMask = allData.CurrentData.raycastMask;
    }
    /// <summary>
    /// Undoes the subscription made in OnEnable and releases every occupation entry this laser
    /// registered.
    /// </summary>
    private void OnDisable()
    {
        if (fightC)
        {
            fightC.OnHitSomething -= NoMoveAfterHit;
        }
        CleanOccupation();
    }


    /// <summary>
    /// With test false, alpha is forced to 1 on each line material that has a _Color property; with
    /// test true it is raised back to 1 only when it is zero or below.
    /// </summary>
    private void SetGoodColor(bool test)
    {
        for (int i = 0; i < startTransform.Length; i++)
        {
            if (startTransform[i].material.HasProperty("_Color"))
            {
                Color inColor = startTransform[i].material.color;
                if (test == false || inColor.a <= 0.0f)
                {
                    inColor.a = 1.0f;
                    startTransform[i].material.color = inColor;
                }
            }

        }
    }
    /// <summary>
    /// Runs on the FightCollider hit event and starts the freeze that MoveLaser counts down: 0.1 s
    /// with a 0.02 s fixed step keeps the beam still for five steps.
    /// </summary>
    private void NoMoveAfterHit(Collider2D collider, DamageReceiver damageReceiver)
    {
        noUpdateTime = allData.CurrentData.dontMoveAfterHitTime;

    }

    /// <summary>
    /// Fits the beam geometry to where the target is now; with moveTargetRot the target is also
    /// turned to lie along the beam.
    /// </summary>
    public void UpdateLaser(Transform target, bool moveTargetRot = true)
    {
        if (startTransform.Length == 0 || !target)
        {
            return;
        }
        // The counter grows on every call, even past the cap, so with maxUpdates 1 only the first
        // call after enabling draws; 0 means no cap.
        updatesSinceLastOnEnable++;
        if (allData.CurrentData.maxUpdates > 0 && updatesSinceLastOnEnable > allData.CurrentData.maxUpdates)
        {
            return;
        }
        for (int i = 0; i < startTransform.Length; i++)
        {
            if (startTransform[i] == null)
            {
                continue;
            }
            startTransform[i].positionCount = 2;

            // World distance in the XY plane divided by this object's y lossy scale: 6 world units
            // at scale 2 give an end point at y 3.
            float distance = ((Vector2)startTransform[i].transform.position - (Vector2)target.position).magnitude / transform.lossyScale.y;

            startTransform[i].SetPosition(startTransform[i].positionCount - 1, new Vector3(0, distance, 0));
            if (startTransform[i].positionCount == 3)
                startTransform[i].SetPosition(1, new Vector3(0, distance * 0.5f, 0));

            // The size offset lengthens only the collider, not the drawn line.
            distance += allData.CurrentData.laserSizeOffset;

            if (laserCollider)
            {
                // Height is the beam length (at least 0.01) plus laserColliderSize.y, and a width
                // from data is used only when it is positive. The centre sits halfway along the
                // beam, so a length of 4 with zero offsets gives size y 4 and offset y 2.
                laserCollider.size = new Vector2(allData.CurrentData.laserColliderSize.x > 0.0f ? allData.CurrentData.laserColliderSize.x : laserCollider.size.x,
                    (distance < 0.01f ? 0.01f : distance) + allData.CurrentData.laserColliderSize.y);

                laserCollider.offset = new Vector2(allData.CurrentData.laserColliderPosOffset.x > 0.0f ? allData.CurrentData.laserColliderPosOffset.x : laserCollider.offset.x,
                    (distance < 0.01f ? 0.00f : distance * 0.5f) + allData.CurrentData.laserColliderPosOffset.y);
            }
            Vector3 relativePos = target.position - startTransform[i].transform.position;
            // The -90° turns the line's local +y axis toward the target: a target straight to the
            // right gives angle 0 and a rotation of -90°.
            float angle = Mathf.Atan2(relativePos.y, relativePos.x) * Mathf.Rad2Deg;
            startTransform[i].transform.rotation = Quaternion.AngleAxis(angle - 90f, Vector3.forward);
            if (moveTargetRot)
            {
                target.rotation = Quaternion.AngleAxis(angle - 90f, Vector3.forward);
            }
        }
        for (int i = 0; i < updatedTransform.Length; i++)
        {
            if (updatedTransform[i] != null)
            {

                // Unlike the line distance, this one is not divided by the lossy scale.
                float distance = ((Vector2)updatedTransform[i].transform.position - (Vector2)target.position).magnitude;

                Vector2 newScale = updatedTransform[i].transform.localScale;
                // Length times the factor, divided by the controller's absolute x scale: distance
                // 3, factor 2 and controller scale -1.5 give 6 / 1.5 = 4.
                newScale.x = distance * updatedTransform[i].xFactorScale;

                newScale.x /= Mathf.Abs(controller.Transform.localScale.x); //si le joueur change de direction il faut neutraliser son scale x
                updatedTransform[i].transform.localScale = newScale;
            }
        }
        // Raises alpha again only if it has faded to zero.
        SetGoodColor(true);
    }




    /// <summary>
    /// The increment i--, i++ leaves i at 0, so each pass releases and removes the first entry
    /// until the list is empty.
    /// </summary>
    private void CleanOccupation()
    {
        for (int i = 0; i < lastRegisteredOccupation.Count; i--, i++)
        {
            SingletonMagic<TemporaryGridOccupationManager>.singleton.Unregister(lastRegisteredOccupation[i]);
            lastRegisteredOccupation.RemoveAt(i);
        }
    }


    /// <summary>
    /// Without a linked ProjectileBehavior, nothing here drives MoveLaser.
    /// </summary>
    private void FixedUpdate()
    {
        if (proj)
        {
            MoveLaser(proj.Dir);
        }
    }

    /// <summary>
    /// Direction is stored even while frozen. The freeze timer drops by one fixed step per call,
    /// and the ray is skipped until it reaches zero.
    /// </summary>
    public void MoveLaser(Vector2 direction)
    {
        Direction = direction;
        if (noUpdateTime > 0.0f)
        {
            noUpdateTime -= Time.fixedDeltaTime;
            return;
        }
        if (startTransform.Length != 0 && startTransform[0])
        {
            Vector2 origin = startTransform[0].transform.position;
            // Lets the ray report colliders that contain the origin; the global flag is set to
            // false right after the cast.
            Physics2D.queriesStartInColliders = true;

            int hits = Physics2D.Raycast(origin, Direction, filter, allHits, allData.CurrentData.maxDistance * SizeLimitationRatio);
            Physics2D.queriesStartInColliders = false;

            int hitIndex = -1;
            // A hit is skipped when its collision with the laser collider is ignored, when its tag
            // is in avoidThisTags with tagFilter on, or when its collider is used by an effector
            // with checkOneWay on. The first hit left in result order ends the beam.
            for (int i = 0; i < hits; i++)
            {
                if (allHits[i])
                {
                    if (laserCollider)
                    {
                        if (Physics2D.GetIgnoreCollision(allHits[i].collider, laserCollider))
                        {
                            continue;
                        }
                    }
                    if (allData.CurrentData.tagFilter == true)
                    {
                        bool isTagProblem = false;
                        for (int t = 0; t < allData.CurrentData.avoidThisTags.Length; t++)
                        {
                            if (allHits[i].collider.CompareTag(allData.CurrentData.avoidThisTags[t]))
                            {
                                isTagProblem = true;
                                break;
                            }
                        }
                        if (isTagProblem)
                        {
                            continue;
                        }
                    }
                    if (allData.CurrentData.checkOneWay)
                    {
                        if (allHits[i].collider.usedByEffector)
                        {
                            continue;
                        }
                    }

                    hitIndex = i;
                    break;
                }
            }
            if (hitIndex != -1)
            {
                target.position = allHits[hitIndex].point;
            }
            else
            {
                // No hit was accepted, so the beam runs the full scaled range along the normalized
                // direction.
                target.position = origin + (Direction.normalized * allData.CurrentData.maxDistance * SizeLimitationRatio);
            }
            // UpdateLaser runs only when an end moved since the last pass.
            if (lastTargetPos != (Vector2)target.position || origin != lastStartPos)
            {
                UpdateLaser(target);
            }

            lastTargetPos = target.position;
            lastStartPos = origin;
            if (allData.CurrentData.addOccupationOnLaserPath && roomC)
            {
                // Every occupationAddTime seconds the old box is dropped and a new one is
                // registered with twice that lifetime, so each box lasts until the next one
                // replaces it.
                if (Time.time - lastOccupationUpdate > allData.CurrentData.occupationAddTime)
                {
                    CleanOccupation();

                    // The box is the beam's bounding rectangle. A negative side moves the corner
                    // and flips its sign, and a zero side becomes 1 so a straight beam still
                    // covers area: start (4,2) to end (1,2) gives corner (1,2) and size (3,1).
                    Vector2 size = lastTargetPos - lastStartPos;

                    Vector2 lastStartPosUsed = lastStartPos;

                    if (size.x == 0.0f)
                    {
                        size.x = 1.0f;
                    }
                    else if (size.x < 0.0f)
                    {
                        lastStartPosUsed.x += size.x;
                        size.x *= -1.0f;
                    }

                    if (size.y == 0.0f)
                    {
                        size.y = 1.0f;
                    }
                    else if (size.y < 0.0f)
                    {
                        lastStartPosUsed.y += size.y;
                        size.y *= -1.0f;
                    }

                    TemporaryGridOccupationManager.TemporaryGridOccupationData data = SingletonMagic<TemporaryGridOccupationManager>.singleton.Register(lastStartPosUsed, roomC.myRoom, size, allData.CurrentData.occupationAddTime * 2.0f, GridOccupationBehavior.Type.NanoWall);


                    lastRegisteredOccupation.Add(data);



                    lastOccupationUpdate = Time.time;
                }
            }
        }
    }

    /// <summary>
    /// Fills only references left unset: the FightCollider, RoomChangeDetector and
    /// ProjectileBehavior come from the controller's children, and the lines and box collider from
    /// this object's children.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (fightC == null)
        {
            this.fightC = this.controller.transform.GetComponentInChildren<FightCollider>();
        }
        if (startTransform == null || startTransform.Length == 0)
        {
            this.startTransform = this.GetComponentsInChildren<LineRenderer>();
        }
        if (roomC == null)
        {
            this.roomC = controller.transform.GetComponentInChildren<RoomChangeDetector>();
        }
        if (laserCollider == null)
        {
            this.laserCollider = this.GetComponentInChildren<BoxCollider2D>();
        }
        if (proj == null)
        {
            proj = controller.transform.GetComponentInChildren<ProjectileBehavior>();
        }
    }

    /// <summary>
    /// Selects the LaserData for these flags; the ray mask and line widths follow only on the next
    /// OnEnable.
    /// </summary>
    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }
}

/// <summary>
/// Per-flag settings read through CurrentData: beam width and range, an update cap where 0 means
/// none, the freeze after a hit, collider sizes and offsets where x is used only when positive,
/// occupation settings, and the ray's layers and skipped tags.
/// </summary>
public class LaserData : GameData
{
    public float laserSize = 1.0f;
    public float laserSizeOffset;
    public float maxDistance = 10.0f;
    public int maxUpdates = 0;
    public float dontMoveAfterHitTime = 0.0f;

    public bool checkOneWay = true;

    public Vector2 laserColliderPosOffset = Vector2.zero;
    public Vector2 laserColliderSize = Vector2.zero;

    public bool addOccupationOnLaserPath = false;
    public float occupationAddTime = 0.5f;
    public LayerMask raycastMask = new LayerMask { value = 2304 };
    public bool tagFilter = true;
    public string[] avoidThisTags = { "SmallDestructible", "DynamicNano" };
}
