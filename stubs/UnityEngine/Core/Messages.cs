// Part of the UnityEngine stand-in: finds and calls a script's message methods (Awake, Update,
// OnTriggerEnter, …) by name, private ones too, as Unity does.
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
    static class Messages
    {
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> cache = new ConcurrentDictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name) => cache.GetOrAdd((type, name), key =>
        {
            for (var t = key.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == key.Item2 && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                        return m;
            return null;
        });

        public static bool Has(Object target, string name) => Find(target.GetType(), name) != null;

        /// <summary>Calls the message if the script has it; an exception is logged, as Unity does.</summary>
        public static void Send(Object target, string name, object arg)
        {
            var m = Find(target.GetType(), name);
            if (m == null)
                return;
            try
            {
                m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        public static object Call(Object target, string name)
        {
            var m = Find(target.GetType(), name);
            try
            {
                return m?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }
}
