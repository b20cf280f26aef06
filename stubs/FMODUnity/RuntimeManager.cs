// Stand-in for FMODUnity.RuntimeManager (FMOD for Unity): one-shots are recorded in OneShots and
// created event instances in Instances (both stand-in only, cleared on EngineLoop.Reset). Every
// non-empty path counts as an existing event; no sound plays.
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        // Stand-in only: one played one-shot.
        public sealed class OneShot
        {
            public string Path;
            public Vector3 Position;
            public GameObject Attached;
        }

        // Stand-in only: the records the host and the tests read.
        public static readonly List<OneShot> OneShots = new List<OneShot>();
        public static readonly List<EventInstanceState> Instances = new List<EventInstanceState>();
        // Stand-in only: event lengths in milliseconds by path, for EventDescription.getLength.
        public static readonly Dictionary<string, int> EventLengths = new Dictionary<string, int>();

        static RuntimeManager()
        {
            EngineLoop.ResetHooks += Clear;
        }

        // Stand-in only: forgets the one-shots and instances (event lengths stay).
        public static void Clear()
        {
            OneShots.Clear();
            Instances.Clear();
        }

        public static void PlayOneShot(string path, Vector3 position = default)
        {
            if (string.IsNullOrEmpty(path))
            {
                Debug.LogWarning("[FMOD] Event not found: " + path);
                return;
            }

            OneShots.Add(new OneShot { Path = path, Position = position });
        }

        public static void PlayOneShotAttached(string path, GameObject gameObject)
        {
            if (string.IsNullOrEmpty(path))
            {
                Debug.LogWarning("[FMOD] Event not found: " + path);
                return;
            }

            OneShots.Add(new OneShot { Path = path, Position = gameObject ? gameObject.transform.position : Vector3.zero, Attached = gameObject });
        }

        public static EventInstance CreateInstance(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new EventNotFoundException(path);
            var state = new EventInstanceState { Path = path };
            Instances.Add(state);
            return new EventInstance(state);
        }

        public static EventDescription GetEventDescription(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new EventNotFoundException(path);
            return new EventDescription(path);
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform)
        {
            AttachInstanceToGameObject(instance, transform, null);
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody)
        {
            if (!instance.isValid())
                return;
            instance.State.AttachedTo = transform;
            instance.State.AttachedRigidbody = rigidBody;
        }
    }

    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path) : base("[FMOD] Event not found: " + path)
        {
        }
    }
}
