// Stand-in for UnityEngine.Physics (Unity engine), kept small: a step moves the rigidbodies and
// sends the trigger and collision messages for pairs whose bounds overlap; the queries test the
// colliders' bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Bodies move with no contact response, so colliders pass through each other, where Unity
    /// pushes them apart. Every shape is tested as its world axis-aligned box, both for the step's
    /// messages and for the queries.
    /// </summary>
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();

        internal static void Reset()
        {
            contacts.Clear();
            ignored.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
        }

        static IEnumerable<Collider> Colliders() => EngineLoop.Components().OfType<Collider>().Where(c => c.Live);

        static bool InMask(Collider c, int mask) => (mask & (1 << c.gameObject.layer)) != 0;

        static bool Allowed(Collider c, int mask, QueryTriggerInteraction q) => InMask(c, mask) && !(c.isTrigger && q == QueryTriggerInteraction.Ignore);

        public static void IgnoreCollision(Collider a, Collider b, bool ignore)
        {
            if (ignore)
                ignored.Add((a, b));
            else
            {
                ignored.Remove((a, b));
                ignored.Remove((b, a));
            }
        }

        /// <summary>
        /// Empty in this stub. Unity applies transform changes to its physics scene here; in this
        /// stub, bounds read the transform each time they are asked for.
        /// </summary>
        public static void SyncTransforms()
        {
        }

        /// <summary>One physics step: bodies move, then the messages of beginning, lasting and ended overlaps go out.</summary>
        internal static void Simulate(float dt)
        {
            var components = EngineLoop.Components().ToArray();
            var holders = new Dictionary<Rigidbody, FixedJoint>();
            foreach (var joint in components.OfType<FixedJoint>())
                if (!joint.destroyed && joint.connectedBody != null && !holders.ContainsKey(joint.connectedBody))
                    holders[joint.connectedBody] = joint;
            foreach (var rb in components.OfType<Rigidbody>())
                rb.Integrate(dt, holders.TryGetValue(rb, out var holder) ? holder : null);

            var live = Colliders().ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Length; i++)
                for (int j = i + 1; j < live.Length; j++)
                {
                    Collider a = live[i], b = live[j];
                    if (ignored.Contains((a, b)) || ignored.Contains((b, a)) || a.attachedRigidbody != null && a.attachedRigidbody == b.attachedRigidbody)
                        continue;
                    // A pair with a trigger passes even when neither collider has a Rigidbody,
                    // where Unity sends trigger messages only if one of the two has one.
                    if (!a.isTrigger && !b.isTrigger && !Dynamic(a) && !Dynamic(b))
                        continue;
                    if (a.bounds.Intersects(b.bounds))
                        now.Add((a, b));
                }

            foreach (var pair in now)
                Send(pair, contacts.Contains(pair) ? "Stay" : "Enter");
            foreach (var pair in contacts)
                if (!now.Contains(pair) && !now.Contains((pair.Item2, pair.Item1)))
                    Send(pair, "Exit");
            contacts = now;
        }

        static bool Dynamic(Collider c)
        {
            var rb = c.attachedRigidbody;
            return rb != null && !rb.isKinematic;
        }

        static void Send((Collider a, Collider b) pair, string phase)
        {
            bool trigger = pair.a.isTrigger || pair.b.isTrigger;
            // OnCollisionStay never goes out in this stub, where Unity sends it on each step the
            // contact lasts; trigger stays are still sent.
            if (!trigger && phase == "Stay")
                return;
            Deliver(pair.a, pair.b, trigger, phase);
            Deliver(pair.b, pair.a, trigger, phase);
        }

        static void Deliver(Collider self, Collider other, bool trigger, string phase)
        {
            if (self.destroyed || other.destroyed)
                return;
            object arg = trigger ? (object)other : new Collision(self, other);
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject)
                targets.Add(rb.gameObject);
            foreach (var go in targets)
                foreach (var mb in go.GetComponents<MonoBehaviour>())
                    if (mb.isActiveAndEnabled)
                        Messages.Send(mb, (trigger ? "OnTrigger" : "OnCollision") + phase, arg);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask, q);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(origin, direction, maxDistance, layerMask, q);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, q);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders())
            {
                // As in Unity, a ray that starts inside a collider does not hit it.
                if (!Allowed(c, layerMask, q) || c.bounds.Contains(origin))
                    continue;
                if (Intersect(c.bounds, origin, dir, out float d, out Vector3 normal) && d <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = d, point = origin + dir * d, normal = normal });
            }

            return hits.ToArray();
        }

        static bool Intersect(Bounds b, Vector3 o, Vector3 d, out float distance, out Vector3 normal)
        {
            float tmin = 0f, tmax = float.PositiveInfinity;
            normal = -d;
            int axisHit = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < b.min[i] || o[i] > b.max[i])
                    {
                        distance = 0f;
                        return false;
                    }

                    continue;
                }

                float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
                if (t1 > t2)
                    (t1, t2) = (t2, t1);
                if (t1 > tmin)
                {
                    tmin = t1;
                    axisHit = i;
                }

                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax)
                {
                    distance = 0f;
                    return false;
                }
            }

            if (axisHit >= 0)
            {
                normal = Vector3.zero;
                normal[axisHit] = d[axisHit] > 0f ? -1f : 1f;
            }

            distance = tmin;
            return true;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Colliders().Where(c => Allowed(c, layerMask, q) && c.bounds.SqrDistance(position) <= radius * radius).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var found = OverlapSphere(position, radius, layerMask, q);
            int n = Mathf.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            OverlapSphere(position, radius, layerMask, q).Length > 0;

        /// <summary>
        /// The orientation argument is ignored, so the box is always axis-aligned, where Unity
        /// turns it by orientation.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var box = new Bounds(center, halfExtents * 2f);
            return Colliders().Where(c => Allowed(c, layerMask, q) && c.bounds.Intersects(box)).ToArray();
        }
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }

    public class Collision
    {
        readonly Collider self;

        internal Collision(Collider self, Collider other)
        {
            this.self = self;
            collider = other;
            var va = self.attachedRigidbody != null ? self.attachedRigidbody.velocity : Vector3.zero;
            var vb = other.attachedRigidbody != null ? other.attachedRigidbody.velocity : Vector3.zero;
            relativeVelocity = vb - va;
        }

        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public Vector3 relativeVelocity { get; }
        public int contactCount => 1;

        /// <summary>
        /// There is always one contact, whatever index is asked for: the point on the other
        /// collider's box nearest this collider's box centre. Unity reports the real contact
        /// points.
        /// </summary>
        public ContactPoint GetContact(int index)
        {
            var p = collider.ClosestPoint(self.bounds.center);
            return new ContactPoint { point = p, normal = (self.bounds.center - p).normalized };
        }
    }

    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        /// <summary>
        /// Unity gives -1 for a layer name it does not know; here only a name that comes once all
        /// 32 layers are taken gives -1.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (!Names.Contains(layerName) && Names.Count < 32)
                Names.Add(layerName);
            return Names.IndexOf(layerName);
        }

        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(i => i >= 0).Aggregate(0, (m, i) => m | (1 << i));

        /// <summary>Stand-in only: the layer names by index; a name first asked for takes the next free layer, as if set in the editor.</summary>
        public static readonly List<string> Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
    }
}
