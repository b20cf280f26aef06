// Stand-in for UnityEngine.Rigidbody (Unity engine): a body that is not kinematic moves by its
// velocity and gravity each physics step, unless a joint holds it; forces change the velocity as
// Unity's ForceModes do.
// MovePosition takes a body that is not kinematic there at the next physics step, as Unity's
// does, and a kinematic one at once.

namespace UnityEngine
{
    /// <summary>
    /// Physics calls Integrate once per step, and Integrate holds all the motion; the force methods
    /// only change velocity and angularVelocity between steps.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool detectCollisions { get; set; } = true;
        public bool freezeRotation { get; set; }
        public Vector3 centerOfMass { get; set; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        internal bool sleeping;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        [System.NonSerialized] Vector3? movePosition;

        public void MovePosition(Vector3 p)
        {
            if (isKinematic)
                transform.position = p;
            else
                movePosition = p;
        }

        public void MoveRotation(Quaternion r) => transform.rotation = r;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic)
                return;
            velocity += Change(force, mode);
            sleeping = false;
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public void AddTorque(Vector3 torque) => AddTorque(torque, ForceMode.Force);

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematic)
                return;
            // Torque goes through the same rule as force, divided by mass, where Unity divides it
            // by the body's inertia tensor.
            angularVelocity += Change(torque, mode);
        }

        public void AddExplosionForce(float force, Vector3 position, float radius, float upwards = 0f, ForceMode mode = ForceMode.Force)
        {
            var d = transform.position - position;
            if (radius > 0f && d.magnitude > radius)
                return;
            // upwards is added to the push direction here, where Unity instead treats the
            // explosion as centred that far below its position.
            AddForce((d.normalized + Vector3.up * upwards).normalized * force * (radius > 0f ? 1f - d.magnitude / radius : 1f), mode);
        }

        Vector3 Change(Vector3 f, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: return f / mass * Time.fixedDeltaTime;
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                case ForceMode.Impulse: return f / mass;
                default: return f;
            }
        }

        public void WakeUp() => sleeping = false;

        public bool IsSleeping() => sleeping;

        // holder: the first live FixedJoint whose connectedBody this is, found once per step by Physics.
        internal void Integrate(float dt, FixedJoint holder)
        {
            if (movePosition is Vector3 target && !destroyed)
                transform.position = target;
            movePosition = null;
            if (isKinematic || sleeping || destroyed || !gameObject.activeInHierarchy)
                return;
            if (holder != null)
            {
                transform.position = holder.transform.TransformPoint(holder.connectedOffset);
                velocity = angularVelocity = Vector3.zero;
                return;
            }

            foreach (var joint in GetComponents<Joint>())
                if (joint.HoldsInPlace)
                {
                    velocity = angularVelocity = Vector3.zero;
                    return;
                }
            if (useGravity)
                velocity += Physics.gravity * dt;
            if (drag > 0f)
                velocity *= 1f / (1f + drag * dt);
            transform.position += velocity * dt;
            if (angularVelocity != Vector3.zero && !freezeRotation)
            {
                angularVelocity *= 1f / (1f + angularDrag * dt);
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
            }
        }
    }

    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic,
        ContinuousSpeculative
    }
}
