/*
 * Fades and shrinks a shadow sprite as the gap between this object and the ground grows.
 * OnFixedUpdate measures the distance from this object's cell down to the ground, or tracks how
 * far x has moved past a detected cliff edge. ModifyVisual turns either one into a 0..1 factor for
 * alpha and scale. OnLateUpdate places the sprite at the first player's x, just above the ground
 * under this object. The original local scale is saved on enable and restored on disable.
 */
using Magic;
using UnityEngine;


public class ProjectedShadow : MagicBehavior, IOnEnable, IOnDisable, IOnFixedUpdate, IOnLateUpdate
{
    public SpriteRenderer artObject;
    public PatternDetector patternDetector;
    public ProjectedShadowData data;

    float distanceFromGround = 0;

    bool isNearCliff = false;
    float baseXOnDetectCliff = 0;

    Vector3 localScaleOrigin;

    public void OnEnableBehavior()
    {
        localScaleOrigin = artObject.transform.localScale;
    }

    public void OnDisableBehavior()
    {
        artObject.transform.localScale = localScaleOrigin;
    }

    public void OnFixedUpdate()
    {
        if (data == null)
            return;

        GetDistanceFromGround();

        ModifyVisual();
    }

    public void OnLateUpdate()
    {
        if (PlayerSpawner.SpawnedPlayers.Count > 0)
        {
            // The sprite's height is 0.5 above the ground found under this object's cell, searched
            // up to 150 below.
            artObject.transform.position = new Vector3(PlayerSpawner.GetFirstPlayer().controller.transform.position.x,
                                                        patternDetector.GetGroundCoordVectorUnder(patternDetector.room.myRoom.WorldToCell(new Vector2(transform.position.x, transform.position.y)), 150f, false).y + 0.5f,
                                                        transform.position.z);
        }
    }

    void GetDistanceFromGround()
    {
        // The cliff base x is recorded only on the frame a cliff within 1 first appears.
        // isNearCliff clears only once no cliff is in front at all.
        if (patternDetector.HasCliffInFrontWithDistance(1) && !isNearCliff)
        {
            isNearCliff = true;
            baseXOnDetectCliff = transform.position.x;
        }
        else if(!patternDetector.HasCliffInFront())
        { 
            isNearCliff = false;
        }

        if (!isNearCliff)
        {
            if (patternDetector.room.myRoom == null)
                return;

            float toSet = patternDetector.GetDistanceFromGround(patternDetector.room.myRoom.WorldToCell(new Vector2(transform.position.x, transform.position.y)), data.maxDistanceToCheckUnderForGround, 0.5f);
            // A negative result is treated as no ground found and keeps the previous distance.
            if (toSet >= 0)
            {
                distanceFromGround = toSet - data.cellOffsetCorrection - 1f;
            }
        }
    }

    void ModifyVisual()
    {
        if (PlayerSpawner.AtLeastOneSpawnedPlayer())
        {
            //Check si le player est dans la plage d'utilisation de la shadow
            if ((distanceFromGround > data.minimumDistance && distanceFromGround < data.MaxDistance) || isNearCliff)
            {
                float controllerDir = PlayerSpawner.GetFirstPlayer().controller.transform.localScale.x;
                float t = 0;
                if (isNearCliff == false)
                {
                    // For example, minimumDistance 1, MaxDistance 5 and a distance of 3 give t
                    // 0.5, halfway between the near and far alpha and between the original and
                    // minimum scale.
                    t = Mathf.InverseLerp(data.minimumDistance, data.MaxDistance, distanceFromGround);
                }
                else
                {
                    // Near a cliff, t follows how far x has moved past the recorded base, up to
                    // cliffOffset in the direction given by the sign of the player's x scale.
                    t = Mathf.InverseLerp(baseXOnDetectCliff, baseXOnDetectCliff + (data.cliffOffset * controllerDir), transform.position.x);
                }
                //Alpha
                float curAlpha = Mathf.Lerp(data.minMaxAlphaValue.y, data.minMaxAlphaValue.x, t);
                artObject.color = new Color(artObject.color.r, artObject.color.g, artObject.color.b, curAlpha);

                //Scale
                Vector3 curScale = Vector3.Lerp(localScaleOrigin, data.minimumScaleDown, t);
                artObject.transform.localScale = curScale;
            }
        }

        //Check si le player est PAS dans la plage d'utilisation de la shadow
        if (distanceFromGround > data.MaxDistance)
        {
            // Beyond MaxDistance the alpha is only lowered to the far value, never raised.
            if (artObject.color.a > data.minMaxAlphaValue.x)
            {
                artObject.color = new Color(artObject.color.r, artObject.color.g, artObject.color.b, data.minMaxAlphaValue.x);
            }
        }
        //Check si le player est PAS dans la plage d'utilisation de la shadow
        if (distanceFromGround < data.minimumDistance && !isNearCliff)
        {
            // Below minimumDistance and away from a cliff, the shadow returns to the near alpha,
            // minMaxAlphaValue.y, and to its original scale.
            artObject.color = new Color(artObject.color.r, artObject.color.g, artObject.color.b, data.minMaxAlphaValue.y);
            artObject.transform.localScale = localScaleOrigin;
        }
    }

    protected override void LinkAllDependencies()
    {
        if (patternDetector == null)
        {
            patternDetector = controller.GetComponentInChildren<PatternDetector>();
        }
    }
}
