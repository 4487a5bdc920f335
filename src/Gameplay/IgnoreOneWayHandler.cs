/*
 * When this object hits an object tagged "OneWay" whose collider is used by an effector, collision
 * between that collider and this one is disabled.
 */
using UnityEngine;

public class IgnoreOneWayHandler : MagicBehavior
{
    public Collider2D myCol;

    protected override void LinkAllDependencies()
    {
        if (myCol == null)
        {
            myCol = GetComponent<Collider2D>();
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("OneWay"))
        {
            if (collision.collider.usedByEffector)
                Physics2D.IgnoreCollision(collision.collider, myCol);
        }
    }
}
