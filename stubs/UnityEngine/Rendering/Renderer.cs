// Stand-in for UnityEngine.Renderer and its kinds, MeshFilter, CombineInstance and StaticBatchingUtility (Unity engine): state only, materials, block and flags.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] sharedMats = new Material[0];
        bool instanced;
        readonly Dictionary<int, object> block = new Dictionary<int, object>();

        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public bool receiveShadows { get; set; } = true;
        public bool isPartOfStaticBatch { get; internal set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        public Material[] sharedMaterials
        {
            get => (Material[])sharedMats.Clone();
            set => sharedMats = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => sharedMats.Length > 0 ? sharedMats[0] : null;
            set
            {
                if (sharedMats.Length == 0)
                    sharedMats = new Material[1];
                sharedMats[0] = value;
            }
        }

        // Unity gives the renderer its own copies of its materials the first time they are asked for.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    instanced = true;
                    sharedMats = sharedMats.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                }

                return sharedMaterials;
            }
            set => sharedMaterials = value;
        }

        public Material material => materials.FirstOrDefault();

        /// <summary>
        /// Unlike Unity, which sizes a sprite's or particle system's bounds to what it draws, any
        /// renderer without a MeshFilter mesh gets an empty box at its position.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null)
                    return new Bounds(transform.position, Vector3.zero);
                var local = mesh.bounds;
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                var e = local.extents;
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(block);

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block.Clear();
            if (properties != null)
                properties.CopyTo(block);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    // No meshes are merged here: the renderers of the objects are only marked as batched.
    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
        {
            foreach (var go in gos)
                foreach (var renderer in go.GetComponents<Renderer>())
                    renderer.isPartOfStaticBatch = true;
        }
    }

    // A mesh to merge; the scripts only group them.
    public struct CombineInstance
    {
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}
