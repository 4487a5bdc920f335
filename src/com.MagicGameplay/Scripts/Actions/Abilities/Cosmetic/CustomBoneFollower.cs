/*
 * Moves its object in LateUpdate, after every Update of the frame, onto a Spine bone that
 * Initialize finds by name. It adds an offset and can also copy the bone's depth, rotation and
 * scale.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

// Keeps an object on a bone of the controller's skeleton
public class CustomBoneFollower : MonoBehaviour
{
    public string boneName;
    public bool followZPosition;
    public bool followBoneRotation;
    public bool followBoneScaleXY;
    public Vector3 offset;

    public CustomAnimatorClassic CustomAnimator { get; set; }

    private Bone bone;

    /// <summary>
    /// Call after setting CustomAnimator and boneName; without an animator, bone stays null and
    /// LateUpdate leaves the object alone.
    /// </summary>
    public void Initialize()
    {
        bone = null;
        if (CustomAnimator)
        {
            CustomAnimator.TryGetBoneData(boneName, out bone);
        }
    }

    private void LateUpdate()
    {
        if (bone == null || !CustomAnimator)
        {
            return;
        }

        Transform skeletonTransform = CustomAnimator.skeletonAnim.transform;
        Vector3 position = bone.GetWorldPosition(skeletonTransform) + offset;
        if (!followZPosition)
        {
            // Keeps the object's own depth, so only x and y follow the bone.
            position.z = transform.position.z;
        }
        transform.position = position;

        if (followBoneRotation)
        {
            // The bone's angle is in skeleton space, so it is added to the skeleton transform's
            // rotation.
            transform.rotation = skeletonTransform.rotation * Quaternion.Euler(0f, 0f, bone.WorldRotationX);
        }

        if (followBoneScaleXY)
        {
            transform.localScale = new Vector3(bone.ScaleX, bone.ScaleY, transform.localScale.z);
        }
    }
}
