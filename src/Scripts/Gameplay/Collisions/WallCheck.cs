/*
 * Tracks which ground colliders count as walls on one side of a controller and reports them to a
 * ClassicWallCheckController. Colliders arrive through trigger enter events and through a periodic
 * box cast in ForceCheck. Each one must pass WallDataCheck: a circle cast along the facing
 * direction whose hit normal is steeper than the wall angle and does not belong to a one-way
 * platform. Accepted colliders stay in the walls list. UnsetWall prunes that list every physics
 * step and, once it is empty, clears the front or back flag chosen by isFront.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic;
using Magic.Helpers;

public class WallCheck : MonoBehaviour
{
    /// <summary>
    /// Chooses the side this checker reports: true drives the front-wall calls and the facing
    /// direction, false drives the back-wall calls and the opposite direction.
    /// </summary>
    public bool isFront = true;
    public ClassicWallCheckController controllerWallcheck;
    public ControllerMovement controllerMov;
    public UturnHandler uturnH;
    public LayerMask groundLayers = 0;
    /// <summary>
    /// A positive value replaces the data's wall angle in WallDataCheck; zero or the default -1
    /// keeps the data's angle.
    /// </summary>
    public float overrideWallAngle = -1f;
    public BoxCollider2D boxCol;
    /// <summary>
    /// When true, the cast origin and direction follow the transform's rotated axes, and the hit
    /// normal is measured against transform.up rather than world up or down.
    /// </summary>
    public bool fromTransformUp = false;

    List<Collider2D> walls = new List<Collider2D>();

    /// <summary>
    /// The circle cast keeps at most five hits, so a tested collider that is not among them is
    /// rejected.
    /// </summary>
    RaycastHit2D[] hitArray = new RaycastHit2D[5];
    /// <summary>
    /// The box cast in ForceCheck keeps at most three hits, so at most three colliders are fed to
    /// OnTriggerEnter2D per check.
    /// </summary>
    RaycastHit2D[] results = new RaycastHit2D[3];

    public RegisterControllers lastWallRegister { get; set; }
    public Vector2 hitPosition { get; private set; }
    public Collider2D lastHit { get; private set; }

    float nextCheck = 0f;
    const float CHECK_EVERY = 0.15f;
    /// <summary>
    /// If no layer is set, falls back to the single layer named Ground, shifted into a bit mask.
    /// </summary>
    public void LayersGUI()
    {
        if (groundLayers.value == 0)
        {
            groundLayers = new LayerMask() { value = 1 << LayerMask.NameToLayer("Ground") };
        }
    }
    public void OnEnable()
    {
        walls.Clear();
    }
    public void OnTriggerEnter2D(Collider2D coll)
    {
        if(!this.boxCol || !this.controllerWallcheck)
            return;

        if(this.WallDataCheck(coll))
        {
            walls.AddUniqueList(coll);

            // Every accepted collider sends the side's set call again, even when the flag is
            // already on.
            if(this.isFront == true)
            {
                this.controllerWallcheck.SetWallCurrentDirection();
            }
            else
            {
                this.controllerWallcheck.SetWallBackDirection();
            }
        }
    }
    /// <summary>
    /// Returns false only for a collider whose PlatformEffector2D uses one-way mode, so callers
    /// negate it to mean "is one-way".
    /// </summary>
    private bool OneWayCheck(Collider2D coll)
    {
        var platformEff2D = coll.GetComponent<PlatformEffector2D>();

        if(platformEff2D && platformEff2D.useOneWay == true)
        {
            return false;
        }

        return true;
    }

    public bool Contains(Collider2D col)
    {
        return this.walls.ContainsCustom(col);
    }
    /// <summary>
    /// Example: with the default wallAngle of 60, a vertical face with normal (1, 0) is 90 degrees
    /// from up and counts as a wall; a slope whose normal is 30 degrees from up does not.
    /// </summary>
    private bool WallDataCheck(Collider2D coll)
    {
        // Trigger colliders and colliders outside groundLayers are rejected before any cast is
        // made.
        bool wallLayerIsGood = coll == null || !coll.isTrigger;
        wallLayerIsGood &= coll == null || ((1 << coll.gameObject.layer) & (int)groundLayers) != 0;
        if (!wallLayerIsGood)
        {
            return false;
        }

        Vector2 boxSize = GetBoxSize();

        // When the reverse gravity rule is active for this controller, the vertical offset, the
        // horizontal offset and the cast direction are all negated.
        bool reverseGravity = ReverseGravitySpecialRule.reversedControllers.Contains(controllerWallcheck.controller) && SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule);
        Vector2 pos = this.transform.position;
        Vector2 direc;
        if(this.fromTransformUp)
        {
            // The origin is the collider offset scaled by the collider transform's lossy scale: y
            // along transform.up, and the absolute x toward the sprite's facing side, flipped for
            // the back checker.
            pos += (Vector2)this.transform.up * this.boxCol.offset.y * this.boxCol.transform.lossyScale.y * (reverseGravity ? -1f : 1f) + 
                Vector2.right * this.uturnH.GetSpriteDirection() * Mathf.Abs(this.boxCol.offset.x) * Mathf.Abs(this.boxCol.transform.lossyScale.x) * (isFront ? 1f : -1f) * (reverseGravity ? -1f : 1f);
            direc = this.transform.right * boxSize.x * Mathf.Sign(this.GetDirection().x) * (reverseGravity ? -1f : 1f);
        }
        else
        {
            pos += Vector2.up * this.boxCol.offset.y * this.boxCol.transform.lossyScale.y * (reverseGravity ? -1f : 1f) + 
                Vector2.right * Mathf.Abs(this.boxCol.offset.x) * Mathf.Abs(this.boxCol.transform.lossyScale.x) * this.GetDirection().x * (reverseGravity ? -1f : 1f);
            direc = boxSize.x * this.GetDirection() * (reverseGravity ? -1f : 1f);
        }
        // Sweeps a circle whose radius is the box height over 1.5 box widths. Example: a 0.5 by 1
        // box casts a circle of radius 1 for 0.75 units.
        int res = Physics2D.CircleCastNonAlloc(pos, boxSize.y, direc, hitArray, boxSize.x * 1.5f, groundLayers);
        int realIndex = -1;
        // Finds coll among the hits by comparing the hash codes of the two collider objects;
        // realIndex stays -1 when coll was not hit.
        for (int i = 0; i < res; i++)
        {
            if (hitArray[i])
            {
                if (((object)hitArray[i].collider).GetHashCode() == ((object)coll).GetHashCode())
                {
                    realIndex = i;
                    break;
                }
            }
        }
        if (realIndex != -1)
        {
            float angleNormalHit = 0f;
            if (fromTransformUp)
            {
                angleNormalHit = Vector2.Angle(hitArray[realIndex].normal, transform.up);
            }
            else
            {
                // Without fromTransformUp, the normal is compared with up or down, whichever it
                // faces, so floors and ceilings give small angles and vertical faces give about
                // 90.
                if (hitArray[realIndex].normal.y > 0f)
                {
                    angleNormalHit = Vector2.Angle(hitArray[realIndex].normal, Vector2.up);
                }
                else
                {
                    angleNormalHit = Vector2.Angle(hitArray[realIndex].normal, -Vector2.up);
                }
            }

            if (angleNormalHit > (this.overrideWallAngle > 0f ? this.overrideWallAngle : this.controllerWallcheck.allData.CurrentData.wallAngle))
            {
                // Hits on one-way platforms never count as walls and never update
                // lastWallRegister.
                bool oneWayCheck = !OneWayCheck(hitArray[realIndex].collider);

                var registerController = hitArray[realIndex].transform.GetComponentInParent<RegisterControllers>();
                if(registerController != null && oneWayCheck == false)
                {
                    this.lastWallRegister = registerController;
                }

                if(oneWayCheck == false)
                {
                    // These values change only when a wall is accepted, so they keep the last
                    // accepted wall's data afterwards.
                    this.hitPosition = this.hitArray[realIndex].point;
                    this.lastHit = coll;
                    return true;
                }
            }
        }

        return false;
    }
    private void RemovePlatformRegister()
    {
        this.lastWallRegister = null;
    }

    /// <summary>
    /// Gives the box size in world units from this transform's lossy scale; the width passes
    /// through MagicMath.SetSign with 1f, while the height keeps the sign of the scale.
    /// </summary>
    public Vector2 GetBoxSize()
    {
        return new Vector2(Magic.Helpers.MagicMath.SetSign(boxCol.size.x * this.transform.lossyScale.x, 1f),
        boxCol.size.y * this.transform.lossyScale.y);
    }

    /// <summary>
    /// UnsetWall runs on every physics step, but the full check waits for the countdown. Example:
    /// with a 0.02 step the countdown goes 0.15, 0.13, ... 0.01, -0.01, so the check runs on the
    /// ninth step, about every 0.18 seconds.
    /// </summary>
    public void FixedUpdate()
    {
        if (!this.boxCol)
        {
            return;
        }

        this.UnsetWall();

        if (nextCheck > 0f)
        {
            nextCheck -= Time.fixedDeltaTime;
            return;
        }

        nextCheck = CHECK_EVERY;

        this.ForceCheck();

        if(this.isFront == true)
        {
            this.controllerWallcheck.RefreshWallFront();
        }
    }

    public void ForceCheck()
    {
        if (this.boxCol)
        {
            // A 0.01-unit downward cast of the box itself, ignoring sibling colliders, collects
            // colliders it is touching; each one goes through the trigger-enter path.
            int checkWall = boxCol.Cast(Vector2.down, this.results, 0.01f, true);
            for(int i = 0; i < checkWall; i++)
            {
                this.OnTriggerEnter2D(this.results[i].collider);
            }

            // Stored walls are tested again because the controller may have turned or moved; i
            // steps back after each removal so that no entry is skipped.
            for (int i = 0; i < this.walls.Count; i++)
            {
                if (!this.WallDataCheck(this.walls[i]))
                {
                    this.walls.RemoveAt(i);
                    i--;
                }
            }

            this.UnsetWall();
        }

        // Sets the side's flag only if it is not already set; the loop stops at the first such
        // call.
        if (this.walls.Count > 0)
        {
            for (int i = 0; i < this.walls.Count; i++)
            {
                if (this.isFront == true)
                {
                    if (!this.controllerWallcheck.HasWallFront)
                    {
                        this.controllerWallcheck.SetWallCurrentDirection();
                        break;
                    }
                }
                else
                {
                    if (!this.controllerWallcheck.HasWallBack)
                    {
                        this.controllerWallcheck.SetWallBackDirection();
                        break;
                    }
                }
            }
        }
    }
    public bool ContainsTag(string tag)
    {
        for (int i = 0; i < this.walls.Count; i++)
        {
            if(this.walls[i] && this.walls[i].CompareTag(tag))
            {
                return true;
            }
        }

        return false;
    }
    public void Refresh()
    {
        if (this.walls.Count > 0)
        {
            if (this.isFront == true)
            {
                this.controllerWallcheck.SetWallCurrentDirection();
            }
            else
            {
                this.controllerWallcheck.SetWallBackDirection();
            }
        }
        else
        {
            this.UnsetWall();
        }
    }
    /// <summary>
    /// Removal filters only by layer; a collider that never passed WallDataCheck is simply not
    /// found.
    /// </summary>
    public void OnTriggerExit2D(Collider2D coll)
    {
        if (this.controllerWallcheck && ((1 << coll.gameObject.layer) & (int)this.groundLayers) != 0)
        {
            walls.Remove(coll);
            this.UnsetWall();
        }
    }
    /// <summary>
    /// Drops destroyed, disabled or inactive colliders; once none remain, it clears
    /// lastWallRegister and, if set, the side's flag.
    /// </summary>
    private void UnsetWall()
    {
        if(this.controllerWallcheck == null)
        {
            return;
        }

        for (int i = 0; i < this.walls.Count; i++)
        {
            if(!this.walls[i] || !this.walls[i].enabled || !this.walls[i].gameObject.activeInHierarchy)
            {
                this.walls.RemoveAt(i);
                i--;
            }
        }

        if(this.walls.Count <= 0)
        {
            this.RemovePlatformRegister();

            if(this.isFront == true && this.controllerWallcheck.HasWallFront)
            {
                this.controllerWallcheck.UnsetWallCurrentDirection();
            }
            else if(this.isFront == false && this.controllerWallcheck.HasWallBack)
            {
                this.controllerWallcheck.UnsetWallBackDirection();
            }
        }
    }
    public void Clear()
    {
        this.walls.Clear();
        this.UnsetWall();
    }
    /// <summary>
    /// Example: a sprite direction of -1 gives (-1, 0) for the front checker and (1, 0) for the
    /// back one.
    /// </summary>
    public Vector2 GetDirection()
    {
        return Vector2.right * (isFront ? uturnH.GetSpriteDirection() : -uturnH.GetSpriteDirection());
    }
}
