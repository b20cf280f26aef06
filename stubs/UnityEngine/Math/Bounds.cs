// Stand-in for UnityEngine.Bounds (Unity engine): real math, no rendering.
using System;

namespace UnityEngine
{
    // A box along the world axes, kept as its middle and half its size.
    [Serializable]
    public struct Bounds
    {
        private Vector3 middle;
        private Vector3 halfSize;

        public Bounds(Vector3 center, Vector3 size)
        {
            middle = center;
            halfSize = size * 0.5f;
        }

        public Vector3 center => middle;
        public Vector3 extents => halfSize;
        public Vector3 size => halfSize * 2f;
        public Vector3 min => middle - halfSize;
        public Vector3 max => middle + halfSize;

        // Grows the box just enough to take the point in.
        public void Encapsulate(Vector3 point)
        {
            Vector3 low = Vector3.Min(min, point);
            Vector3 high = Vector3.Max(max, point);
            middle = (low + high) * 0.5f;
            halfSize = (high - low) * 0.5f;
        }

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }

        // Inside or on a face.
        public bool Contains(Vector3 point)
        {
            Vector3 low = min;
            Vector3 high = max;
            for (int axis = 0; axis < 3; axis++)
            {
                if (point[axis] < low[axis] || point[axis] > high[axis])
                {
                    return false;
                }
            }
            return true;
        }

        // The boxes overlap or touch: on no axis does one end before the other starts.
        public bool Intersects(Bounds bounds)
        {
            Vector3 low = min;
            Vector3 high = max;
            Vector3 otherLow = bounds.min;
            Vector3 otherHigh = bounds.max;
            for (int axis = 0; axis < 3; axis++)
            {
                if (high[axis] < otherLow[axis] || otherHigh[axis] < low[axis])
                {
                    return false;
                }
            }
            return true;
        }

        // The point of the box nearest to the given one: each axis held between the faces.
        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 low = min;
            Vector3 high = max;
            for (int axis = 0; axis < 3; axis++)
            {
                point[axis] = Mathf.Clamp(point[axis], low[axis], high[axis]);
            }
            return point;
        }

        public float SqrDistance(Vector3 point) => (ClosestPoint(point) - point).sqrMagnitude;
    }
}
