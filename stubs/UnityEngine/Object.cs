// Stand-in for the Unity engine: Object (name, hideFlags, Instantiate, Destroy, FindObjectOfType, destroyed objects equal null). Not Unity's code; written from the game's calls.
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        string _name = "";
        internal bool _destroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// This base version returns the stored name even after the object is destroyed, unlike
        /// Unity, where reading name on a destroyed object throws MissingReferenceException.
        /// </summary>
        internal virtual string GetName() => _name;
        internal virtual void SetName(string value) => _name = value ?? "";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal Object ShallowCopy() => (Object)MemberwiseClone();

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, false, default, default);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Cloner.Instantiate(original, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);

        public static void Destroy(Object obj) => Host.Destroy(obj, 0f);

        public static void Destroy(Object obj, float t) => Host.Destroy(obj, t);

        // The first component of that type on an active object of the scene (prefabs are not in the scene).
        public static T FindObjectOfType<T>() where T : Object
        {
            var objects = Host.Objects;
            for (int i = 0, n = objects.Count; i < n; i++)
            {
                GameObject go = objects[i];
                if (!go.IsLive) continue;
                if (go is T self) return self;
                var comps = go._components;
                for (int j = 0; j < comps.Count; j++)
                {
                    if (comps[j] is T t && !comps[j]._destroyed) return t;
                }
            }
            return null;
        }
    }
}
