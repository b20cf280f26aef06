// Stand-in for UnityEngine.Joint and FixedJoint (Unity engine): a joint links its body to
// connectedBody, or to the world when none is set; a FixedJoint to the world holds its body still.
namespace UnityEngine
{
    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public bool enableCollision { get; set; }

        internal virtual bool HoldsInPlace => false;
    }

    public class FixedJoint : Joint
    {
        internal override bool HoldsInPlace => connectedBody == null;
    }
}
