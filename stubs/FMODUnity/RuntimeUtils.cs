// Stand-in for FMODUnity.RuntimeUtils and EventRefAttribute (FMOD for Unity).
using FMOD;
using UnityEngine;

namespace FMODUnity
{
    /// <summary>
    /// Only the Vector3 form of To3DAttributes; the package also builds them from a Transform or
    /// GameObject.
    /// </summary>
    public static class RuntimeUtils
    {
        static VECTOR ToVector(Vector3 vec) => new VECTOR { x = vec.x, y = vec.y, z = vec.z };

        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos) => new ATTRIBUTES_3D
        {
            position = ToVector(pos),
            forward = ToVector(Vector3.forward),
            up = ToVector(Vector3.up)
        };
    }

    public class EventRefAttribute : PropertyAttribute
    {
    }
}
