// Stand-in for UnityEngine.Material, Shader and MaterialPropertyBlock (Unity engine): state only, values by property id.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        public Shader shader { get; set; }

        /// <summary>
        /// Unlike Unity, this Material holds no property values, so copying takes only the shader
        /// and name.
        /// </summary>
        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>
        /// Ids here count up from 1 in order of first request; Unity hands out other unique ints,
        /// so only equality between ids carries over.
        /// </summary>
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                    ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        internal static string NameOf(int id)
        {
            lock (ids)
                return ids.FirstOrDefault(pair => pair.Value == id).Key ?? id.ToString();
        }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public bool isEmpty => values.Count == 0;

        public void Clear() => values.Clear();

        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
        public void SetTexture(int nameID, Texture value) => values[nameID] = value;

        public float GetFloat(int nameID) => Get<float>(nameID);
        public Color GetColor(int nameID) => Get<Color>(nameID);
        public Texture GetTexture(int nameID) => Get<Texture>(nameID);

        T Get<T>(int nameID) => values.TryGetValue(nameID, out var v) && v is T t ? t : default;

        // Stand-in only: the values by property name, for a host to print.
        public override string ToString() => "{" + string.Join(", ", values.Select(pair => $"{Shader.NameOf(pair.Key)}={pair.Value}")) + "}";

        internal void CopyFrom(Dictionary<int, object> source)
        {
            values.Clear();
            foreach (var pair in source)
                values[pair.Key] = pair.Value;
        }

        internal void CopyTo(Dictionary<int, object> target)
        {
            foreach (var pair in values)
                target[pair.Key] = pair.Value;
        }
    }
}
