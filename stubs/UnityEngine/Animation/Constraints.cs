// Stand-in for UnityEngine.Animations.ParentConstraint (Unity engine): state only, sources and offsets; nothing moves.
using System.Collections.Generic;

namespace UnityEngine.Animations
{
    public class ParentConstraint : Behaviour
    {
        readonly List<ConstraintSource> sources = new List<ConstraintSource>();
        readonly List<Vector3> rotationOffsets = new List<Vector3>();

        public bool constraintActive { get; set; }
        public bool locked { get; set; }
        public Axis rotationAxis { get; set; } = Axis.X | Axis.Y | Axis.Z;
        public Axis translationAxis { get; set; } = Axis.X | Axis.Y | Axis.Z;
        public int sourceCount => sources.Count;

        public int AddSource(ConstraintSource source)
        {
            sources.Add(source);
            rotationOffsets.Add(Vector3.zero);
            return sources.Count - 1;
        }

        public void SetRotationOffset(int index, Vector3 value) => rotationOffsets[index] = value;

    }

    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    [System.Flags]
    public enum Axis
    {
        None = 0,
        X = 1,
        Y = 2,
        Z = 4
    }
}
