// Stand-in for UnityEngine.LineRenderer (Unity engine): state only, the positions set.
using System;

namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, Mathf.Max(0, value));
        }

        /// <summary>
        /// Unlike Unity, this stub cannot read positions back.
        /// </summary>
        public void SetPositions(Vector3[] points) => Array.Copy(points, positions, Mathf.Min(points.Length, positions.Length));

    }
}
