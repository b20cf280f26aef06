// Stand-in for UnityEngine.GameObject (Unity engine): components, active state and the messages
// that activation sends (Awake, OnEnable, OnDisable).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Holds its components in a list whose first entry is always its Transform, and walks the
    /// transform tree to send activation and deactivation to each Behaviour. Destroying runs every
    /// OnDestroy before any component is forgotten.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;

        /// <summary>Stand-in only: a prefab asset is never active in the scene; its clones are.</summary>
        public bool isPrefabAsset { get; set; }

        /// <summary>
        /// Any value is kept here; Unity rejects layers outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Always the active scene here; Unity gives the scene the object belongs to.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();
        /// <summary>
        /// Any string is accepted here and by CompareTag and the tag searches; Unity raises an
        /// error for a tag that is not defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; private set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var t = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            t.gameObjectField = this;
            transform = t;
            this.components.Add(t);
            EngineLoop.Register(this);
            foreach (var c in components)
                if (c != typeof(RectTransform) && c != typeof(Transform))
                    AddComponent(c);
        }

        public bool activeSelf
        {
            get => activeSelfField;
            internal set => activeSelfField = value;
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isPrefabAsset || !activeSelfField)
                    return false;
                var p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (activeSelfField == value)
                return;
            bool wasActive = activeInHierarchy;
            activeSelfField = value;
            bool isActive = activeInHierarchy;
            if (!wasActive && isActive)
                ActivateTree();
            else if (wasActive && !isActive)
                DeactivateTree();
        }

        internal void ActivateTree()
        {
            foreach (var c in components.ToArray())
                if (c is Behaviour b && !b.destroyed)
                    b.OnBecameActive();
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.activeSelfField)
                    child.gameObject.ActivateTree();
        }

        internal void DeactivateTree()
        {
            foreach (var c in components.ToArray())
                if (c is Behaviour b && !b.destroyed)
                    b.OnBecameInactive();
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.activeSelfField)
                    child.gameObject.DeactivateTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) => AddComponentInternal(componentType, true);

        internal Component AddComponentInternal(Type componentType, bool activate)
        {
            if (componentType == typeof(RectTransform) && !(transform is RectTransform))
            {
                var rt = new RectTransform();
                rt.gameObjectField = this;
                rt.CopyFrom(transform);
                components[0] = rt;
                transform = rt;
                return rt;
            }

            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null)
                        AddComponentInternal(t, activate);

            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObjectField = this;
            ObjectCloner.InitSerializedFields(c, componentType);
            components.Add(c);
            EngineLoop.Register(c);
            if (activate && c is Behaviour b && activeInHierarchy)
                b.OnBecameActive();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();

        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive) => Descend(includeInactive).SelectMany(g => g.GetComponents(type)).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => Descend(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

        public Component GetComponentInParent(Type type) => Ascend(false).SelectMany(g => g.GetComponents(type)).FirstOrDefault();

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive) => Ascend(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInParent<T>(includeInactive));
        }

        IEnumerable<GameObject> Descend(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !isPrefabAsset)
                yield break;
            yield return this;
            foreach (var child in transform.children.ToArray())
                if (includeInactive || child.gameObject.activeSelfField)
                    foreach (var g in child.gameObject.Descend(includeInactive))
                        yield return g;
        }

        IEnumerable<GameObject> Ascend(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy || t.gameObject.isPrefabAsset)
                    yield return t.gameObject;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

        /// <summary>
        /// The options are ignored: a missing receiver goes unreported here, while Unity logs an
        /// error for RequireReceiver.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                    Messages.Send(mb, methodName, value);
        }

        // A name with '/' is a path: an object of the first name, then its children by name.
        public static GameObject Find(string name)
        {
            int slash = name.IndexOf('/');
            // A leading '/' stays part of the searched name here, whereas Unity reads it as a path
            // that starts at a root object.
            if (slash <= 0)
                return EngineLoop.GameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
            var child = Find(name.Substring(0, slash))?.transform.Find(name.Substring(slash + 1));
            return child != null && child.gameObject.activeInHierarchy ? child.gameObject : null;
        }

        public static GameObject FindWithTag(string tag) => EngineLoop.GameObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);

        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);

        public static GameObject[] FindGameObjectsWithTag(string tag) => EngineLoop.GameObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        internal override void DestroyNow()
        {
            if (destroyed)
                return;
            if (activeInHierarchy)
                DeactivateTree();
            foreach (var child in transform.children.ToArray())
                child.gameObject.DestroyNow();
            // Every component is still found until all of their OnDestroy have run.
            var own = components.Where(c => !(c is Transform)).ToArray();
            foreach (var c in own)
                if (!c.destroyed)
                    c.SendDestroy();
            foreach (var c in own)
                c.Forget();
            transform.SetParent(null, false);
            transform.destroyed = true;
            EngineLoop.Unregister(transform);
            base.DestroyNow();
            EngineLoop.Unregister(this);
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }
}
