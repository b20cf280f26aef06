// Stand-in for UnityEngine.Rect (Unity engine): real math, no rendering.
using System;

namespace UnityEngine
{
    // A rectangle from its corner (x, y) across width and up height.
    [Serializable]
    public struct Rect
    {
        private float left;
        private float bottom;
        private float width;
        private float height;

        public Rect(float x, float y, float width, float height)
        {
            left = x;
            bottom = y;
            this.width = width;
            this.height = height;
        }

        // The left and bottom edges are inside, the right and top ones not.
        public bool Contains(Vector2 point) => point.x >= left && point.x < left + width && point.y >= bottom && point.y < bottom + height;
    }
}
