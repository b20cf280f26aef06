// Stand-in for UnityEngine's colliders (Unity engine): each has world-space bounds (box, sphere,
// capsule) that Physics tests for triggers and queries.
namespace UnityEngine
{
    /// <summary>
    /// Each collider is tested as its world axis-aligned box. ClosestPoint gives the nearest point
    /// on that box, where Unity uses the collider's real shape, so spheres, capsules and rotated
    /// boxes act here as the box around them.
    /// </summary>
    public class Collider : Component
    {
        bool enabledField = true;

        public bool enabled
        {
            get => enabledField;
            set => enabledField = value;
        }

        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal bool Live => !destroyed && enabledField && gameObject.activeInHierarchy;

        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

        /// <summary>World bounds of a local box (center, size) through this transform.</summary>
        protected Bounds WorldBox(Vector3 center, Vector3 size)
        {
            var t = transform;
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            var h = size * 0.5f;
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)));
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => WorldBox(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
                return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        public override Bounds bounds
        {
            get
            {
                var size = Vector3.one * (2f * radius);
                size[direction] = Mathf.Max(height, 2f * radius);
                return WorldBox(center, size);
            }
        }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }
}
