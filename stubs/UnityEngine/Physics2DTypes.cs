// Stand-in for UnityEngine's 2D physics result types: Collision2D, ContactPoint2D, ContactFilter2D, RaycastHit2D, ColliderDistance2D (Unity engine, not rebuilt).
namespace UnityEngine
{
    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody => collider ? collider.attachedRigidbody : null;
        public Rigidbody2D otherRigidbody => otherCollider ? otherCollider.attachedRigidbody : null;
    }

    public class Collision2D
    {
        internal ContactPoint2D[] contactPoints = new ContactPoint2D[0];

        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public GameObject gameObject => !collider ? null : collider.attachedRigidbody ? collider.attachedRigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject ? gameObject.transform : null;
        public Vector2 relativeVelocity { get; internal set; }
        public ContactPoint2D[] contacts => (ContactPoint2D[])contactPoints.Clone();

        public ContactPoint2D GetContact(int index) => contactPoints[index];

        public int GetContacts(ContactPoint2D[] contacts)
        {
            int n = System.Math.Min(contacts.Length, contactPoints.Length);
            System.Array.Copy(contactPoints, contacts, n);
            return n;
        }
    }

    public struct ContactFilter2D
    {
        public bool useLayerMask;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask layerMask)
        {
            this.layerMask = layerMask;
            useLayerMask = true;
        }

        // Unity's default filter leaves out trigger colliders (useTriggers is false).
        internal bool includeTriggers;

        internal bool Accepts(Collider2D c) => (includeTriggers || !c.isTrigger) && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);

        internal static ContactFilter2D Legacy(int layerMask) => new ContactFilter2D { useLayerMask = true, layerMask = layerMask, includeTriggers = true };
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        /// <summary>
        /// distance is an internal field in this stub, so code outside the engine cannot read it,
        /// unlike Unity, where RaycastHit2D.distance is a public property.
        /// </summary>
        internal float distance;
        public Collider2D collider { get; internal set; }
        public Transform transform => collider ? collider.transform : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct ColliderDistance2D
    {
        public Vector2 pointA { get; internal set; }
        public Vector2 pointB { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public bool isValid { get; internal set; }
        public bool isOverlapped => isValid && distance < 0f;
    }
}
