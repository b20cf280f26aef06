// Stand-in for UnityEngine.Animator (Unity engine): state only, the parameters set and the state played, by the clock.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // By name, so that the host and the tests read them back as set.
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        string stateName = "";
        float stateStart, stateOffset, fadeEnd = -1f;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }

            return (int)~crc;
        }

        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value;

        // No transition consumes a trigger here: it stays set until ResetTrigger (read it with GetBool).
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters[name] = false;

        public float GetFloat(string name) => Get<float>(name);
        public int GetInteger(string name) => Get<int>(name);
        public bool GetBool(string name) => Get<bool>(name);

        T Get<T>(string name) => parameters.TryGetValue(name, out var v) && v is T t ? t : default;

        public void Play(string stateName) => Enter(stateName, 0f);

        // The new state is current at once; the fade shows as a next clip until it ends.
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1) => Enter(stateName, fixedTransitionDuration);

        void Enter(string name, float fade)
        {
            stateName = name;
            stateStart = Time.time;
            stateOffset = 0f;
            fadeEnd = fade > 0f ? Time.time + fade : -1f;
        }

        // Back to the default state with the parameters at their defaults.
        public void Rebind()
        {
            parameters.Clear();
            Enter("", 0f);
        }

        public void Update(float deltaTime) => stateOffset += deltaTime;

        public int GetNextAnimatorClipInfoCount(int layerIndex) => Time.time + stateOffset < fadeEnd ? 1 : 0;

        // A state lasts as long as the controller's clip of its name, else one second.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float length = 1f;
            foreach (var clip in runtimeAnimatorController?.animationClips ?? new AnimationClip[0])
                if (clip != null && clip.name == stateName)
                    length = clip.length;
            int hash = StringToHash(stateName);
            float time = Time.time - stateStart + stateOffset;
            return new AnimatorStateInfo(hash, length, length > 0f ? time / length : 1f);
        }
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; }
        public float length { get; }
        public float normalizedTime { get; }

        internal AnimatorStateInfo(int hash, float length, float normalizedTime)
        {
            shortNameHash = hash;
            this.length = length;
            this.normalizedTime = normalizedTime;
        }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public enum AnimatorUpdateMode
    {
        Normal,
        AnimatePhysics,
        UnscaledTime
    }
}
