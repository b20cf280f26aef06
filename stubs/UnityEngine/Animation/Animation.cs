// Stand-in for UnityEngine.Animation (legacy), AnimationClip and AnimationEvent (Unity engine): state
// only, the clip playing, by the clock; a clip's events are sent to the object's scripts as their time passes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        List<AnimationClip> clips = new List<AnimationClip>();
        readonly List<AnimationClip> queue = new List<AnimationClip>();
        [NonSerialized] AnimationClip playing;
        [NonSerialized] float playStart;
        [NonSerialized] float firedUntil;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;

        public void AddClip(AnimationClip clip, string newName)
        {
            var named = clip.name == newName ? clip : new AnimationClip { name = newName, length = clip.length, wrapMode = clip.wrapMode, events = clip.events };
            clips.RemoveAll(c => c.name == newName);
            clips.Add(named);
        }

        public AnimationClip GetClip(string name)
        {
            if (clip != null && clip.name == name)
                return clip;
            return clips.Find(c => c != null && c.name == name);
        }

        public bool isPlaying
        {
            get
            {
                Advance();
                return playing != null;
            }
        }

        public bool IsPlaying(string name) => isPlaying && playing.name == name;

        public bool Play() => clip != null && Play(clip.name);

        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);

        public bool Play(string animation, PlayMode mode)
        {
            var found = GetClip(animation);
            if (found == null)
            {
                Debug.LogWarning($"The animation state {animation} could not be played because it couldn't be found!");
                return false;
            }

            queue.Clear();
            playing = found;
            playStart = Time.time;
            firedUntil = -1f;
            if (found.events.Length > 0)
                EngineLoop.Defer(FireEvents);
            return true;
        }

        /// <summary>
        /// The fade length is ignored and the clip becomes the one playing at once, whereas Unity
        /// blends from the current state into it over that time.
        /// </summary>
        public void CrossFade(string animation, float fadeLength = 0.3f) => Play(animation);

        public void PlayQueued(string animation)
        {
            var found = GetClip(animation);
            if (found == null)
                return;
            if (isPlaying)
                queue.Add(found);
            else
                Play(animation);
        }

        public void Stop()
        {
            playing = null;
            queue.Clear();
        }

        /// <summary>
        /// An empty body in this stub, unlike Unity, which at once applies the current state of the
        /// playing clips to the object; here nothing is posed.
        /// </summary>
        public void Sample()
        {
        }

        // Sends each event of the playing clip whose time has come, once per play, then looks again next frame.
        void FireEvents()
        {
            var clipPlaying = playing;
            if (clipPlaying == null || destroyed)
                return;
            float t = Time.time - playStart;
            foreach (var e in clipPlaying.events)
                if (e.time > firedUntil && e.time <= t)
                    Send(e);
            firedUntil = t;
            if (playing == clipPlaying && t < clipPlaying.length)
                EngineLoop.Defer(FireEvents);
        }

        void Send(AnimationEvent e)
        {
            foreach (var mb in GetComponents<MonoBehaviour>())
            {
                var m = Messages.Find(mb.GetType(), e.functionName);
                if (m == null)
                    continue;
                var p = m.GetParameters();
                object arg = p.Length == 0 ? null : p[0].ParameterType == typeof(AnimationEvent) ? e : p[0].ParameterType == typeof(string) ? e.stringParameter
                    : p[0].ParameterType == typeof(float) ? e.floatParameter : p[0].ParameterType == typeof(int) ? e.intParameter : (object)e.objectReferenceParameter;
                Messages.Send(mb, e.functionName, arg);
            }
        }

        // Ends the clip once its length has passed and starts the next queued one where it ended.
        void Advance()
        {
            while (playing != null && (playing.wrapMode & (WrapMode.Loop | WrapMode.PingPong | WrapMode.ClampForever)) == 0
                && Time.time - playStart >= playing.length)
            {
                playStart += playing.length;
                playing = queue.Count > 0 ? queue[0] : null;
                if (queue.Count > 0)
                    queue.RemoveAt(0);
            }
        }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];

        public void AddEvent(AnimationEvent evt) => events = new List<AnimationEvent>(events) { evt }.ToArray();
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public string stringParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }
}
