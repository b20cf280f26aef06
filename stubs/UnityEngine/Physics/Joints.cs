// Stand-in for UnityEngine.Joint, FixedJoint and ConfigurableJoint (Unity engine): a joint links its
// body to connectedBody, or to the world when none is set; a FixedJoint to the world, or a
// ConfigurableJoint to the world with every axis locked, holds its body still; a FixedJoint's
// connectedBody keeps the place it had, relative to the joint's object, when it was connected.
namespace UnityEngine
{
    public class Joint : Component
    {
        Rigidbody connected;
        internal Vector3 connectedOffset;

        public Rigidbody connectedBody
        {
            get => connected;
            set
            {
                connected = value;
                if (value != null)
                    connectedOffset = transform.InverseTransformPoint(value.position);
            }
        }

        public bool enableCollision { get; set; }

        internal virtual bool HoldsInPlace => false;
    }

    public class FixedJoint : Joint
    {
        internal override bool HoldsInPlace => connectedBody == null;
    }

    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
        public bool swapBodies { get; set; }

        internal override bool HoldsInPlace => connectedBody == null && xMotion == ConfigurableJointMotion.Locked && yMotion == ConfigurableJointMotion.Locked
            && zMotion == ConfigurableJointMotion.Locked && angularXMotion == ConfigurableJointMotion.Locked && angularYMotion == ConfigurableJointMotion.Locked
            && angularZMotion == ConfigurableJointMotion.Locked;
    }

    public enum ConfigurableJointMotion
    {
        Locked,
        Limited,
        Free
    }
}
