// Stand-in for the Unity engine: GameObject (components, activation, tags, layers, SendMessage, Find). Not Unity's code; written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>(4);
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal bool _isPrefab;
        string _tag = "Untagged";
        int _layer;
        int _cacheVersion = -1;
        bool _activeCache, _liveCache;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            Host.RegisterObject(this);
        }

        public Transform transform => _transform;

        public string tag
        {
            get => _tag;
            // Any string is accepted as a tag here, and null becomes "Untagged". Unity throws for
            // a tag that is not defined in the project.
            set => _tag = value ?? "Untagged";
        }

        public int layer
        {
            get => _layer;
            // Any int is kept as the layer here. Unity rejects values outside 0 to 31 with an
            // error.
            set => _layer = value;
        }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get { Refresh(); return _activeCache; }
        }

        // Active in the hierarchy, in the scene (not a prefab) and not destroyed: what gets messages and physics.
        internal bool IsLive
        {
            get { Refresh(); return _liveCache; }
        }

        void Refresh()
        {
            if (_cacheVersion == Host.HierarchyVersion) return;
            Transform p = _transform._parent;
            _activeCache = _activeSelf && (p is null || p._gameObject.activeInHierarchy);
            _liveCache = _activeCache && !_destroyed && !_isPrefab;
            _cacheVersion = Host.HierarchyVersion;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed) return;
            bool was = IsLive;
            _activeSelf = value;
            Host.HierarchyChanged();
            bool now = IsLive;
            if (was != now) Host.LiveChanged(this, now);
        }

        public bool CompareTag(string tag) => _tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return _transform;
            if (componentType == typeof(RectTransform)) return ToRectTransform();
            var c = (Component)Activator.CreateInstance(componentType, true);
            Cloner.FillDefaults(c, 0);
            Attach(c);
            if (c is Behaviour b && IsLive && !Host.Deferring) Host.AwakeAndEnable(b);
            return c;
        }

        internal void Attach(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
            Host.RegisterComponent(c);
        }

        // AddComponent<RectTransform>() replaces the object's Transform, keeping its place and children.
        internal RectTransform ToRectTransform()
        {
            if (_transform is RectTransform existing) return existing;
            Transform old = _transform;
            var rt = new RectTransform();
            rt._gameObject = this;
            rt._localPosition = old._localPosition;
            rt._localRotation = old._localRotation;
            rt._localScale = old._localScale;
            rt._parent = old._parent;
            if (old._parent is not null)
            {
                int i = old._parent._children.IndexOf(old);
                old._parent._children[i] = rt;
            }
            rt._children.AddRange(old._children);
            foreach (Transform child in rt._children) child._parent = rt;
            old._children.Clear();
            old._parent = null;
            old._destroyed = true;
            _components[0] = rt;
            _transform = rt;
            rt.MarkDirty();
            foreach (Transform child in rt._children) child.MarkDirty();
            Host.StructureChanged();
            return rt;
        }

        public T GetComponent<T>()
        {
            var comps = _components;
            for (int i = 0; i < comps.Count; i++)
            {
                if (comps[i] is T t) return t;
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            T found = GetComponent<T>();
            if (found is not null) return found;
            var children = _transform._children;
            for (int i = 0; i < children.Count; i++)
            {
                found = children[i]._gameObject.GetComponentInChildren<T>(includeInactive);
                if (found is not null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go._components)
            {
                if (c is T t) list.Add(t);
            }
            foreach (Transform child in go._transform._children) Collect(child._gameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = _transform; t is not null; t = t._parent)
            {
                GameObject go = t._gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                T found = go.GetComponent<T>();
                if (found is not null) return found;
            }
            return default;
        }

        // Calls the method of that name on every MonoBehaviour of this object; inactive objects get nothing.
        public void SendMessage(string methodName, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            Component[] comps = _components.ToArray();
            foreach (Component c in comps)
            {
                if (!(c is MonoBehaviour mb) || mb._destroyed) continue;
                var method = Messages.ByName(mb.GetType(), methodName);
                if (method is null) continue;
                received = true;
                Messages.InvokeByName(method, mb, null, false);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // The first active scene object of that name; "a/b" looks for child b of an object named a.
        public static GameObject Find(string name)
        {
            if (name is null) return null;
            string first = name, rest = null;
            int slash = name.IndexOf('/');
            if (slash >= 0)
            {
                first = name.Substring(0, slash);
                rest = name.Substring(slash + 1);
            }
            var objects = Host.Objects;
            for (int i = 0, n = objects.Count; i < n; i++)
            {
                GameObject go = objects[i];
                if (!go.IsLive || go.name != first) continue;
                if (rest is null) return go;
                Transform t = go._transform.Find(rest);
                if (t is not null && t._gameObject.IsLive) return t._gameObject;
            }
            return null;
        }
    }
}
