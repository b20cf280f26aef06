// Stand-in for UnityEngine.ParticleSystem (Unity engine): state only, playing by the clock; collisions come from the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float duration = 5f, lifetime = 5f, startTime, pausedElapsed, stoppedAt;
        bool loop = true, playing, paused;
        MinMaxGradient startColor = Color.white;
        readonly List<ParticleCollisionEvent> collisions = new List<ParticleCollisionEvent>();

        public MainModule main => new MainModule(this);

        // Emission ends after the duration (unless looping) or at Stop; the system plays on until
        // the last particles have lived their lifetime.
        float Elapsed => paused ? pausedElapsed : Time.time - startTime;
        float EmitEnd => Mathf.Min(loop ? float.PositiveInfinity : duration, stoppedAt);
        /// <summary>
        /// Unity ends isPlaying when the last live particle dies. This stub assumes every particle
        /// lives exactly lifetime after emission ends. Example: duration 5, lifetime 5, not looping
        /// gives false at 10 s.
        /// </summary>
        public bool isPlaying => playing && !paused && Elapsed < EmitEnd + lifetime;
        public bool isEmitting => playing && !paused && Elapsed < EmitEnd;

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (ps.paused)
                    ps.startTime = Time.time - ps.pausedElapsed;
                else if (!ps.isPlaying)
                    ps.startTime = Time.time;
                ps.stoppedAt = float.PositiveInfinity;
                ps.playing = true;
                ps.paused = false;
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (stopBehavior == ParticleSystemStopBehavior.StopEmitting && ps.isPlaying)
                    ps.stoppedAt = Mathf.Min(ps.stoppedAt, ps.Elapsed);
                else
                    ps.playing = ps.paused = false;
            }
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            foreach (var e in collisions)
                if (e.colliderComponent != null && e.colliderComponent.gameObject == go)
                    collisionEvents.Add(e);
            return collisionEvents.Count;
        }

        // Stand-in only: a particle hits the event's collider. As with the collision module's
        // messages on, that object's scripts get OnParticleCollision(this object) and this
        // object's scripts OnParticleCollision(that object).
        public void Collide(ParticleCollisionEvent collision)
        {
            var other = collision.colliderComponent.gameObject;
            collisions.Add(collision);
            try
            {
                other.SendMessage("OnParticleCollision", gameObject, SendMessageOptions.DontRequireReceiver);
                if (other != gameObject)
                    gameObject.SendMessage("OnParticleCollision", other, SendMessageOptions.DontRequireReceiver);
            }
            finally
            {
                collisions.Remove(collision);
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) => this.system = system;

            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
            /// <summary>
            /// Unlike Unity, which keeps the whole curve and its mode, only constantMax is stored.
            /// Reading gives back a constant curve of that value.
            /// </summary>
            public MinMaxCurve startLifetime { get => system.lifetime; set => system.lifetime = value.constantMax; }
            public float duration { get => system.duration; set => system.duration = value; }
            public bool loop { get => system.loop; set => system.loop = value; }
        }

        public struct MinMaxCurve
        {
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float constant { get => constantMax; set => constantMin = constantMax = value; }

            public MinMaxCurve(float constant) : this() => this.constant = constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }

            public MinMaxGradient(Color color) : this() => this.color = color;

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; set; }
        public Vector3 normal { get; set; }
        public Vector3 velocity { get; set; }
        public Component colliderComponent { get; set; }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }
}
