using Magic.Helpers;
using UnityEngine;

/// <summary>
/// This class is a modifier that compensates the gravity when modifying the angle of the projectile.
/// </summary>
public class OffsetAngleCompensateGravityProjectileModifier : ProjectileSpawnModifier
{
    /// <summary>
    /// This maximum gravity absorbed , to stop weirds things
    /// </summary>
    public float maxGravTaken = 40;

    public override void AfterInitProj(MagicCustomController ProjController)
    {

    }

    public override void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos, ref Transform transform)
    {

    }

    public override void BeforeInitProj(MagicCustomController projController, MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos)
    {
        base.BeforeInitProj(projController, spawner, ref baseTraj, ref spawnPos);
        BasicShootTargetManager shootT = null;
        UturnHandler uturnHandler = null;

        if (spawner.TryGetSpecificBehavior(out shootT) && spawner.TryGetSpecificBehavior(out uturnHandler))
        {
            Vector2 target = shootT.GetNextTargetPosition();
            // Vector2.zero counts as no target, and the trajectory is then left unchanged.
            if (target != Vector2.zero)
            {
                GenericGravityHandler genericG = null;
                BaseControllerMovement baseMove = null;

                if (projController.TryGetSpecificBehavior(out genericG)
                    && projController.TryGetSpecificBehavior(out baseMove)
                    && OffsetAngleCompensateGravityProjectileModifier.solve_ballistic_arc(
                        spawnPos, //Projectile position
                        baseMove.allData.CurrentData.speedXHandle.GetValue(projController), //Projectile speed
                        target, //position
                        Mathf.Min(maxGravTaken, genericG.allData.CurrentData.customGravity), //projectile gravity
                        out Vector3 s0,
                        out Vector3 s1) > 0)
                {
                    // s0 is the lower, flatter arc. Converting to Vector2 drops z.
                    baseTraj = s0;
                    shootT.SetShootDirectionAndForce(baseTraj);
                }
            }
        }
    }

    /// <summary>
    /// This method is used to solve the ballistic arc.
    /// </summary>
    /// <param name="proj_pos">The projectile position.</param>
    /// <param name="proj_speed">The projectile speed.</param>
    /// <param name="target">The target.</param>
    /// <param name="gravity">The gravity.</param>
    /// <param name="s0">The s0 output.</param>
    /// <param name="s1">The s1 output.</param>
    /// <returns>The solutions count.</returns>
    public static int solve_ballistic_arc(Vector3 proj_pos, float proj_speed, Vector3 target, float gravity,
        out Vector3 s0, out Vector3 s1)
    {
        s0 = Vector3.zero;
        s1 = Vector3.zero;

        // Target vector
        Vector3 diff = target - proj_pos;
        // Positions arrive from Vector2 with z = 0, so groundDist is simply the absolute x
        // distance.
        Vector3 diffXZ = new Vector3(diff.x, 0f, diff.z);
        float groundDist = diffXZ.magnitude;

        // Squared and quad speed
        float speed2 = proj_speed * proj_speed;
        // Solves tan(theta) = (v^2 ± sqrt(v^4 - g(g x^2 + 2 y v^2))) / (g x). Example: v 10, g 10,
        // x 5, y 0 gives a root of 7500, about 86.6.
        float speed4 = proj_speed * proj_speed * proj_speed * proj_speed;

        // Delta's components
        float y = diff.y;
        float x = groundDist;
        float gx = gravity * x;

        // Solve for thetha
        float root = speed4 - gravity * (gravity * x * x + 2 * y * speed2);

        // No solution
        if (root < 0)
        {
            // A negative root means the target is out of reach at this speed, and both outputs
            // stay zero.
            return 0;
        }
        else
        {
            root = Mathf.Sqrt(root);

            // For the example above, ang1 is about 15 degrees and ang2 is about 75 degrees.
            float ang1 = Mathf.Atan2(speed2 - root, gx);
            float ang2 = Mathf.Atan2(speed2 + root, gx);

            // The angles are equal only when the root is zero, which means there is a single
            // grazing solution.
            int numSolutions = ang1 != ang2 ? 2 : 1;

            Vector3 dir = diffXZ.normalized;

            // Convert from angle to Cartesian coordinates and set the out parameters.
            s0 = dir * Mathf.Cos(ang1) * proj_speed + Vector3.up * Mathf.Sin(ang1) * proj_speed;
            if (numSolutions > 1)
            {
                s1 = dir * Mathf.Cos(ang2) * proj_speed + Vector3.up * Mathf.Sin(ang2) * proj_speed;
            }
            return numSolutions;
        }
    }
}
