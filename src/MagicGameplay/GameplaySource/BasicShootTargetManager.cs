/*
 * Base for components that place projectiles for a controller. Subclasses supply the weapon
 * direction, the IK rules and a local shoot offset, and this class turns an aim direction into a
 * world spawn point. The point starts from a pivot chosen in priority order: a named Spine bone,
 * then a spawn transform, then the controller centre. The shoot offset, rotated to the aim, is
 * added to that pivot. The class also keeps an angular recoil state that grows each frame up to a
 * cap, and it links animation and movement components from the controller's children when they are
 * unassigned.
 */
using UnityEngine;
using Spine.Unity;

public abstract class BasicShootTargetManager : ShootTargetManager
{
    public AngularRecoil angularRecoil { get; set; } = new AngularRecoil();
    public ControllerAnimation controllerAnim;
    public CustomAnimatorClassic customAnimatorClassic;
    public ControllerMovement move;
    public Transform projectileSpawnPos;
    public Transform[] additionnalProjectileSpawnPos;
    public string weaponBoneName = "Weapon_Pivot";
    /// <summary>
    /// Set from outside, for example by the weapon-visual add-on when its group is chosen.
    /// </summary>
    public Vector2 AdditionnalSpawnOffset { get; set; }

    public abstract Vector2 GetWeaponDirection();
    public abstract bool ShouldUpdateIK();
    public abstract Vector2 GetShootOffset();

    public virtual bool ShouldInverseXTargetForIkWhenUturn()
    {
        return true;
    }

    public virtual bool ShouldUpdateIkEachFrame()
    {
        return true;
    }

    public virtual Vector2 GetNextTargetPosition()
    {
        return Vector2.zero;
    }

    public override Vector2 GetShootSpawnPos(Vector2 dir, bool useBounds = true, int indexProjSpawnPos = 0, bool resetDesiredSpeedX = true)
    {
        Vector2 pivotPos = GetBonePivotPos(useBounds, indexProjSpawnPos);
        var shootOffset = GetShootOffset();

        // The offset is authored for a weapon pointing along +X, so it is rotated from
        // Vector3.right to the aim direction. Example: an offset of (1,0) with dir (0,2) becomes
        // (0,1), which is then added to the pivot.
        return pivotPos + (Vector2)(Quaternion.FromToRotation(Vector3.right, dir.normalized) * shootOffset);
    }

    public override Vector2 GetShootSpawnPos(Vector2 dir, Vector2 offset, int indexProjSpawnPos = 0)
    {
        Vector2 pivotPos = GetBonePivotPos(true, indexProjSpawnPos);
        // The extra offset is added before rotation, so it turns with the aim as well. This
        // overload always uses the bounds-based centre as its last fallback.
        var shootOffset = GetShootOffset() + offset;

        return pivotPos + (Vector2)(Quaternion.FromToRotation(Vector3.right, dir.normalized) * shootOffset);
    }

    public Vector3 GetBonePivotPos(bool useBounds = true, int indexProjSpawnPos = 0)
    {
        // The Spine bone is used only when the Final renderer is shown and its skeleton object is
        // active. When it is, the bone wins for every spawn index. Otherwise the position falls
        // through to the spawn transforms.
        if (controllerAnim && controllerAnim.CurrentRendType == ControllerAnimation.RendererType.Final && customAnimatorClassic 
            && customAnimatorClassic && customAnimatorClassic.skeletonAnim && customAnimatorClassic.skeletonAnim.gameObject.activeInHierarchy)
        {
            var customBone = customAnimatorClassic.skeletonAnim.Skeleton.FindBone(weaponBoneName);

            if (customBone != null)
            {
                return customBone.GetWorldPosition(customAnimatorClassic.skeletonAnim.transform);
            }
        }

        // An index of 0 or less selects the main spawn transform. A higher index reads that same
        // slot of the additional array. A missing or empty slot drops to the controller centre.
        if (indexProjSpawnPos <= 0)
        {
            if (projectileSpawnPos)
            {
                return projectileSpawnPos.transform.position;
            }
        }
        else
        {
            if (additionnalProjectileSpawnPos.Length > indexProjSpawnPos && additionnalProjectileSpawnPos[indexProjSpawnPos])
            {
                return additionnalProjectileSpawnPos[indexProjSpawnPos].transform.position;
            }
        }

        // useBounds only picks which of the movement component's centre methods serves as the
        // final fallback.
        if (!useBounds)
        {
            return move.GetControllerCenterNoBounds();
        }

        return move.GetControllerCenter();
    }

    public virtual void SetMaxAngularRecoil(float max)
    {
        angularRecoil.currentMaxRecoil = max;
    }

    public virtual void SetAngularRecoilValues(AngularRecoil.RecoilType type, float newV)
    {
        angularRecoil.recoilPerSecond = newV;
        angularRecoil.type = type;
    }

    public void ResetAngularRecoil()
    {
        angularRecoil.currentRecoil = 0;
        // Resetting also forces the type back to Cumulative, so a RandomPerShoot setting must be
        // applied again after a reset.
        angularRecoil.type = AngularRecoil.RecoilType.Cumulative;
    }

    public void AddAngularRecoil()
    {
        if (angularRecoil.type == AngularRecoil.RecoilType.Cumulative)
        {
            // Recoil grows by recoilPerSecond times the frame time on each call and is clamped at
            // currentMaxRecoil. Example: 60 per second at 0.016 s adds 0.96 per frame, up to the
            // default cap of 30. For RandomPerShoot this method changes nothing.
            angularRecoil.currentRecoil = Mathf.Min(angularRecoil.currentMaxRecoil, angularRecoil.currentRecoil + Time.deltaTime * angularRecoil.recoilPerSecond);
        }
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        // Each reference is searched among the controller's children only when the inspector left
        // it empty.
        if (controllerAnim == null)
            controllerAnim = controller.transform.GetComponentInChildren<ControllerAnimation>();
        if (move == null)
            move = controller.transform.GetComponentInChildren<ControllerMovement>();
        if (customAnimatorClassic == null)
            customAnimatorClassic = controller.transform.GetComponentInChildren<CustomAnimatorClassic>();
    }

    public class AngularRecoil
    {
        public RecoilType type;
        public float currentRecoil = 0;
        public float recoilPerSecond = 0;
        public float currentMaxRecoil = 30;

        public enum RecoilType { Cumulative, RandomPerShoot }
    }
}
