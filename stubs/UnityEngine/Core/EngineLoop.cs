// Stand-in only (no Unity counterpart): plays the engine's frame in Unity's order, for the start
// (example/) and the tests. Step(dt) runs one frame: fixed steps with physics, Start, Update,
// coroutines and Invoke, LateUpdate, the cameras' OnPreCull and OnPostRender, end of frame, then
// the destroys that are due.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the registered objects, components, coroutines, Invokes and pending destroys in static
    /// lists that Step works through in a fixed order each frame. Each pass iterates a copy, so
    /// callbacks may add or remove entries meanwhile.
    /// </summary>
    public static class EngineLoop
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static readonly List<Action> deferred = new List<Action>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static float fixedAccumulator;

        class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float time;
            public float repeat;
        }

        /// <summary>Clears the scene and the clock, for a fresh run.</summary>
        public static void Reset()
        {
            foreach (var go in gameObjects.ToArray())
                if (go.transform.parent == null)
                    go.DestroyNow();
            foreach (var go in gameObjects.ToArray())
                go.DestroyNow();
            foreach (var c in components.ToArray())
                c.destroyed = true;
            gameObjects.Clear();
            components.Clear();
            startQueue.Clear();
            destroyQueue.Clear();
            deferred.Clear();
            invokes.Clear();
            coroutines.Clear();
            fixedAccumulator = 0f;
            Time.Reset();
            Physics.Reset();
            ResetHooks?.Invoke();
        }

        /// <summary>Other stand-ins clear their own state here when the scene is reset.</summary>
        public static event Action ResetHooks;

        /// <summary>Runs frames of <paramref name="deltaTime"/> seconds until <paramref name="seconds"/> have passed.</summary>
        public static void Run(float seconds, float deltaTime = 0.02f)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / deltaTime));
            for (int i = 0; i < frames; i++)
                Step(deltaTime);
        }

        /// <summary>Runs <paramref name="action"/> in the next frame, after Update (asynchronous completions).</summary>
        public static void Defer(Action action) => deferred.Add(action);

        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            Time.unscaledTime += deltaTime;
            float scaled = deltaTime * Time.timeScale;

            RunStarts();
            fixedAccumulator += scaled;
            // Runs as many fixed steps as the accumulated time allows, with no cap; Unity limits
            // one frame's catch-up through Time.maximumDeltaTime.
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-5f && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.time = Time.fixedTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Time.inFixedTimeStep = true;
                SendAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                ResumeCoroutines(Coroutine.Wait.Fixed);
                Time.inFixedTimeStep = false;
            }

            Time.time = Time.fixedTime + fixedAccumulator;
            Time.deltaTime = scaled;
            RunStarts();
            SendAll("Update");
            var due = deferred.ToArray();
            deferred.Clear();
            foreach (var action in due)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            RunInvokes();
            ResumeCoroutines(Coroutine.Wait.Frame);
            SendAll("LateUpdate");
            Render();
            ResumeCoroutines(Coroutine.Wait.EndOfFrame);
            // Destroys run after rendering and end of frame here, whereas Unity finishes them
            // before the frame renders.
            RunDestroys();
        }

        // Each enabled camera draws: the scripts on its object get OnPreCull before and OnPostRender after.
        static void Render()
        {
            foreach (var c in components.ToArray())
            {
                if (!(c is Camera camera) || !camera.isActiveAndEnabled)
                    continue;
                // Only these two camera messages are sent; Unity also sends OnPreRender between
                // them.
                foreach (var message in new[] { "OnPreCull", "OnPostRender" })
                    foreach (var mb in camera.GetComponents<MonoBehaviour>())
                        if (mb.isActiveAndEnabled)
                            Messages.Send(mb, message, null);
            }
        }

        static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                var batch = startQueue.ToArray();
                startQueue.Clear();
                foreach (var mb in batch)
                {
                    if (mb.started || !mb.isActiveAndEnabled)
                        continue;
                    mb.started = true;
                    Messages.Send(mb, "Start", null);
                }
            }
        }

        static void SendAll(string message)
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && mb.started && mb.isActiveAndEnabled)
                    Messages.Send(mb, message, null);
        }

        static void ResumeCoroutines(Coroutine.Wait phase)
        {
            foreach (var c in coroutines.ToArray())
                if (c.Ready(phase))
                    c.Advance();
            coroutines.RemoveAll(c => c.done);
        }

        static void RunInvokes()
        {
            foreach (var entry in invokes.ToArray())
            {
                if (!entry.target)
                {
                    invokes.Remove(entry);
                    continue;
                }

                if (Time.time < entry.time || !entry.target.isActiveAndEnabled)
                    continue;
                if (entry.repeat > 0f)
                    entry.time += entry.repeat;
                else
                    invokes.Remove(entry);
                Messages.Send(entry.target, entry.method, null);
            }
        }

        static void RunDestroys()
        {
            foreach (var entry in destroyQueue.ToArray())
            {
                if (entry.time > Time.time)
                    continue;
                destroyQueue.Remove(entry);
                if (entry.obj)
                    entry.obj.DestroyNow();
            }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj.destroyQueued && delay <= 0f)
                return;
            obj.destroyQueued = true;
            destroyQueue.Add((obj, Time.time + delay));
        }

        internal static void QueueStart(MonoBehaviour mb)
        {
            if (!mb.started)
                startQueue.Add(mb);
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat) =>
            invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + delay, repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour target, string method) =>
            invokes.RemoveAll(e => e.target == target && (method == null || e.method == method));

        internal static bool IsInvoking(MonoBehaviour target, string method) =>
            invokes.Any(e => e.target == target && e.method == method);

        internal static void Register(GameObject go) => gameObjects.Add(go);

        internal static void Register(Component c) => components.Add(c);

        internal static void Unregister(GameObject go) => gameObjects.Remove(go);

        internal static void Unregister(Component c) => components.Remove(c);

        internal static IEnumerable<GameObject> GameObjects() => gameObjects.ToArray();

        internal static IEnumerable<Component> Components() => components.ToArray();

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
                return gameObjects.Where(g => !g.destroyed && !IsAsset(g) && (includeInactive || g.activeInHierarchy)).ToArray();
            return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed && !IsAsset(c.gameObject)
                && (includeInactive || (c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)))).ToArray();
        }

        static bool IsAsset(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent)
                if (t.gameObject.isPrefabAsset)
                    return true;
            return false;
        }
    }
}
