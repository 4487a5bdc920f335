// Stand-in for spine-unity's components (Esoteric Software): SkeletonAnimation, BoneFollower and the bone helpers.
using UnityEngine;

namespace Spine.Unity
{
    public interface ISkeletonAnimation
    {
        Skeleton Skeleton { get; }
    }

    public delegate void UpdateBonesDelegate(ISkeletonAnimation animated);

    public class SkeletonAnimation : MonoBehaviour, ISkeletonAnimation
    {
        public Skeleton Skeleton { get; } = new Skeleton();
        public AnimationState AnimationState { get; } = new AnimationState();

        public event UpdateBonesDelegate UpdateWorld;

        /// <summary>
        /// This only raises UpdateWorld and nothing is animated, where spine-unity first advances
        /// and applies the AnimationState and updates the skeleton.
        /// </summary>
        void Update()
        {
            UpdateWorld?.Invoke(this);
        }
    }

    public class BoneFollower : MonoBehaviour
    {
    }

    public static class SkeletonExtensions
    {
        public static Vector2 GetLocalPosition(this Bone bone)
        {
            return new Vector2(bone.X, bone.Y);
        }

        public static void SetLocalPosition(this Bone bone, Vector2 position)
        {
            bone.X = position.x;
            bone.Y = position.y;
        }

        public static Vector3 GetWorldPosition(this Bone bone, Transform spineGameObjectTransform)
        {
            return spineGameObjectTransform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY));
        }
    }
}
