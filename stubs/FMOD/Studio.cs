// Stand-in for FMOD.Studio (FMOD for Unity): event instances keep their state (started, stopped,
// parameters, 3D position) in a shared EventInstanceState, so that copies of the struct see it.
// No sound plays.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    // Stand-in only: what happened to one event instance, for the host and the tests.
    public sealed class EventInstanceState
    {
        public string Path { get; internal set; }
        public int StartCount { get; internal set; }
        public bool Started => StartCount > 0;
        public bool Playing { get; internal set; }
        public bool Stopped => Started && !Playing;
        public STOP_MODE? StopMode { get; internal set; }
        public bool CueTriggered { get; internal set; }
        public float Volume { get; internal set; } = 1f;
        public bool Released { get; internal set; }
        public bool Destroyed { get; internal set; }
        public ATTRIBUTES_3D Attributes { get; internal set; }
        public Transform AttachedTo { get; internal set; }
        public Rigidbody AttachedRigidbody { get; internal set; }
        public Dictionary<string, float> Parameters { get; } = new Dictionary<string, float>();

        public Vector3 Position
        {
            get
            {
                if (AttachedTo != null)
                    return AttachedTo.position;
                var p = Attributes.position;
                return new Vector3(p.x, p.y, p.z);
            }
        }

        internal void DestroyIfDone()
        {
            if (Released && !Playing)
                Destroyed = true;
        }
    }

    public struct EventInstance
    {
        internal EventInstanceState state;

        internal EventInstance(EventInstanceState state)
        {
            this.state = state;
        }

        // Stand-in only: the shared state, null for an empty handle.
        public EventInstanceState State => state;

        public bool isValid() => state != null && !state.Destroyed;

        public void clearHandle() => state = null;

        public RESULT start()
        {
            if (!isValid())
                return RESULT.ERR_INVALID_HANDLE;
            state.StartCount++;
            state.Playing = true;
            state.StopMode = null;
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            if (!isValid())
                return RESULT.ERR_INVALID_HANDLE;
            // Both stop modes end playback at once here. In FMOD, ALLOWFADEOUT keeps the instance
            // stopping until its fades end, and a released instance is destroyed later, at a
            // system update, not inside this call.
            state.Playing = false;
            state.StopMode = mode;
            state.DestroyIfDone();
            return RESULT.OK;
        }

        public RESULT release()
        {
            if (!isValid())
                return RESULT.ERR_INVALID_HANDLE;
            state.Released = true;
            state.DestroyIfDone();
            return RESULT.OK;
        }

        public RESULT triggerCue()
        {
            if (!isValid())
                return RESULT.ERR_INVALID_HANDLE;
            state.CueTriggered = true;
            return RESULT.OK;
        }

        /// <summary>
        /// Any name is stored here and ignoreseekspeed is ignored; FMOD rejects a name the event
        /// does not define with ERR_EVENT_NOTFOUND.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (!isValid())
                return RESULT.ERR_INVALID_HANDLE;
            state.Parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (!isValid())
                return RESULT.ERR_INVALID_HANDLE;
            state.Attributes = attributes;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            if (!isValid())
                return RESULT.ERR_INVALID_HANDLE;
            state.Volume = volume;
            return RESULT.OK;
        }

        public RESULT getDescription(out EventDescription description)
        {
            description = isValid() ? new EventDescription(state.Path) : default;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public override bool Equals(object obj) => obj is EventInstance other && ReferenceEquals(state, other.state);

        public override int GetHashCode() => state == null ? 0 : state.GetHashCode();
    }

    public struct EventDescription
    {
        readonly string path;

        internal EventDescription(string path)
        {
            this.path = path;
        }

        public bool isValid() => path != null;

        // The length in milliseconds comes from FMODUnity.RuntimeManager.EventLengths (0 if unset).
        public RESULT getLength(out int length)
        {
            length = 0;
            if (!isValid())
                return RESULT.ERR_INVALID_HANDLE;
            FMODUnity.RuntimeManager.EventLengths.TryGetValue(path, out length);
            return RESULT.OK;
        }
    }
}
