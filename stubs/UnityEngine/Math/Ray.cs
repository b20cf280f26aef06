// Stand-in for UnityEngine.Ray (Unity engine): real math, no rendering.
using System;

namespace UnityEngine
{
    // A start point and a unit direction.
    [Serializable]
    public struct Ray
    {
        private Vector3 start;
        private Vector3 heading;

        public Ray(Vector3 origin, Vector3 direction)
        {
            start = origin;
            heading = direction.normalized;
        }

        public Vector3 origin => start;
        public Vector3 direction => heading;
    }
}
