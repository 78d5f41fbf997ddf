// Stand-in for the Unity engine: Host, the player around the scripts (scene loading, the frame loop, messages, destruction) for the start and the tests. Not Unity's code; written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class Host
    {
        // ---- Public API (the start and the tests) ----

        // Set by Application.Quit.
        public static bool QuitRequested { get; set; }

        // True from a scene's loading until its first frame (Start and the first updates) has begun.
        public static bool FirstFrameDue { get; private set; }

        // The PlayerPrefs file; read when first needed, written on every Set.
        public static string PrefsPath { get; set; } = "PlayerPrefs.txt";

        // The last Debug lines, as printed ("[t=12.34] message").
        public static List<string> Log { get; } = new List<string>();

        const int LogKeep = 10000;
        const float FrameTime = 1f / 60f;

        static readonly List<(string name, Action setup)> s_scenes = new List<(string, Action)>();
        static string s_activeScene = "";
        static string s_pendingScene;
        static bool s_inFrame;

        // The set-up that builds a scene; SceneManager.LoadScene(name or its index in registration order) runs it.
        public static void RegisterScene(string name, Action setup)
        {
            int i = SceneIndex(name);
            if (i >= 0) s_scenes[i] = (name, setup);
            else s_scenes.Add((name, setup));
        }

        // A fresh run, as a new process: every object destroyed, time, input, layer collisions and Random's seed reset, then the scene loaded.
        public static void Boot(string sceneName, int seed = 1)
        {
            DestroyAll(true);
            s_pendingDestroy.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_pendingStart.Clear();
            s_pendingScene = null;
            Compact(true);
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            Random.Reseed(seed);
            PlayerPrefs.Forget();
            QuitRequested = false;
            Log.Clear();
            LoadSceneNow(sceneName);
        }

        // go and its hierarchy become an asset: no messages, no physics, not found; Instantiate makes scene copies of it.
        public static void MarkPrefab(GameObject go)
        {
            bool was = go.IsLive;
            SetPrefab(go._transform);
            HierarchyChanged();
            if (was && !Deferring) Deactivate(go);
        }

        static void SetPrefab(Transform t)
        {
            t._gameObject._isPrefab = true;
            foreach (Transform child in t._children) SetPrefab(child);
        }

        // One frame of 1/60 s: due fixed steps (FixedUpdate, physics), Update, coroutines and Invoke, HostFrame, end of frame.
        public static void Frame()
        {
            s_inFrame = true;
            FirstFrameDue = false;
            try
            {
                // Every frame advances time by the fixed FrameTime of 1/60 s. In Unity, the frame
                // length follows the real time each frame took.
                Time.BeginFrame(FrameTime);
                Input.BeginFrame();
                RunStarts();
                while (Time.NextFixedStep())
                {
                    RunStarts();
                    Time.s_inFixed = true;
                    RunMessage(FixedUpdaters, m => m.FixedUpdate);
                    Physics.Step(Time.fixedDeltaTime);
                    Time.s_inFixed = false;
                }
                RunStarts();
                RunMessage(Updaters, m => m.Update);
                RunCoroutines();
                RunInvokes();
                RunHostFrames();
                Input.EndFrame();
                RunDestroys();
                Compact(false);
                if (s_pendingScene is not null)
                {
                    string scene = s_pendingScene;
                    s_pendingScene = null;
                    LoadSceneNow(scene);
                }
            }
            finally
            {
                Time.s_inFixed = false;
                s_inFrame = false;
            }
        }

        // Frames until that much unscaled time has passed (whole frames); stops early once the game quits.
        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        // ---- Registries ----

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Behaviour> Updaters = new List<Behaviour>();
        internal static readonly List<Behaviour> FixedUpdaters = new List<Behaviour>();
        internal static readonly List<Behaviour> Framers = new List<Behaviour>();
        internal static readonly List<Collider> Colliders = new List<Collider>();
        internal static readonly List<Rigidbody> Bodies = new List<Rigidbody>();

        internal static int HierarchyVersion;
        internal static int StructureVersion;
        internal static bool Deferring;
        static bool s_listsDirty;

        internal static void HierarchyChanged() => HierarchyVersion++;

        internal static void StructureChanged() => StructureVersion++;

        internal static void RegisterObject(GameObject go)
        {
            Objects.Add(go);
            HierarchyChanged();
        }

        internal static void RegisterComponent(Component c)
        {
            if (c is Behaviour b)
            {
                Messages m = b._messages = Messages.For(b.GetType());
                if (m.Update is not null) Updaters.Add(b);
                if (m.FixedUpdate is not null) FixedUpdaters.Add(b);
                if (m.HostFrame) Framers.Add(b);
            }
            else if (c is Collider col)
            {
                Colliders.Add(col);
            }
            else if (c is Rigidbody rb)
            {
                Bodies.Add(rb);
            }
            StructureChanged();
        }

        static void Compact(bool force)
        {
            if (!s_listsDirty && !force) return;
            s_listsDirty = false;
            Objects.RemoveAll(o => o._destroyed);
            Updaters.RemoveAll(b => b._destroyed);
            FixedUpdaters.RemoveAll(b => b._destroyed);
            Framers.RemoveAll(b => b._destroyed);
            Colliders.RemoveAll(c => c._destroyed);
            Bodies.RemoveAll(r => r._destroyed);
        }

        // ---- Messages ----

        internal static void Send(Behaviour b, Func<Component, object, object> message, object arg = null)
        {
            try
            {
                object result = message(b, arg);
                // Any message whose method returns an IEnumerator is run here as a coroutine.
                // Unity allows this only for some messages, such as Start, and reports an error
                // when Update is written as a coroutine.
                if (result is IEnumerator routine && b is MonoBehaviour mb && mb._gameObject.IsLive) StartCoroutine(mb, routine, null);
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        static void RunMessage(List<Behaviour> list, Func<Messages, Func<Component, object, object>> pick)
        {
            for (int i = 0, n = list.Count; i < n; i++)
            {
                Behaviour b = list[i];
                if (!b._started || !b._enabled || b._destroyed || !b._gameObject.IsLive) continue;
                Send(b, pick(b._messages));
            }
        }

        // Awake once, then OnEnable when enabled; Start comes before its first update.
        internal static void AwakeAndEnable(Behaviour b)
        {
            if (b._destroyed) return;
            if (!b._awoken)
            {
                b._awoken = true;
                if (b._messages.Awake is not null) Send(b, b._messages.Awake);
            }
            if (b._enabled && !b._enableSent && !b._destroyed && b._gameObject.IsLive)
            {
                b._enableSent = true;
                if (b._messages.OnEnable is not null) Send(b, b._messages.OnEnable);
                if (!b._started && !b._pendingStart)
                {
                    b._pendingStart = true;
                    s_pendingStart.Add(b);
                }
            }
        }

        internal static void LiveChanged(GameObject go, bool live)
        {
            if (Deferring) return;
            if (live) Activate(go);
            else Deactivate(go);
        }

        // Awake and OnEnable for each component of each active object in the hierarchy, parents first.
        internal static void Activate(GameObject go)
        {
            if (!go.IsLive) return;
            Component[] comps = go._components.ToArray();
            foreach (Component c in comps)
            {
                if (!go.IsLive) return;
                if (c is Behaviour b) AwakeAndEnable(b);
            }
            foreach (Transform child in go._transform._children.ToArray())
            {
                if (ReferenceEquals(child._parent, go._transform)) Activate(child._gameObject);
            }
        }

        // OnDisable for whatever was enabled in the hierarchy; its coroutines stop.
        static void Deactivate(GameObject go)
        {
            Component[] comps = go._components.ToArray();
            foreach (Component c in comps)
            {
                if (!(c is Behaviour b)) continue;
                if (b._enableSent)
                {
                    b._enableSent = false;
                    if (b._messages.OnDisable is not null) Send(b, b._messages.OnDisable);
                }
                if (b is MonoBehaviour mb) StopAll(mb);
            }
            foreach (Transform child in go._transform._children.ToArray())
            {
                if (child._gameObject._activeSelf) Deactivate(child._gameObject);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (Deferring || !b._awoken || b._destroyed) return;
            if (b._enabled)
            {
                AwakeAndEnable(b);
            }
            else if (b._enableSent)
            {
                b._enableSent = false;
                if (b._messages.OnDisable is not null) Send(b, b._messages.OnDisable);
            }
        }

        static List<Behaviour> s_pendingStart = new List<Behaviour>();
        static List<Behaviour> s_startBatch = new List<Behaviour>();

        static void RunStarts()
        {
            while (s_pendingStart.Count > 0)
            {
                List<Behaviour> batch = s_pendingStart;
                s_pendingStart = s_startBatch;
                s_startBatch = batch;
                foreach (Behaviour b in batch)
                {
                    b._pendingStart = false;
                    if (b._destroyed || b._started || !b._enabled || !b._gameObject.IsLive) continue;
                    b._started = true;
                    if (b._messages.Start is not null) Send(b, b._messages.Start);
                }
                batch.Clear();
            }
        }

        static void RunHostFrames()
        {
            float dt = Time.deltaTime, udt = Time.unscaledDeltaTime;
            for (int i = 0, n = Framers.Count; i < n; i++)
            {
                Behaviour b = Framers[i];
                if (!b._enabled || b._destroyed || !b._gameObject.IsLive) continue;
                try
                {
                    // HostFrame is called directly on the Behaviour and is not a Unity message.
                    // Unity's Behaviour has no such method and its player never calls one.
                    b.HostFrame(dt, udt);
                }
                catch (Exception e)
                {
                    LogException(e);
                }
            }
        }

        // ---- Coroutines and Invoke ----

        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, double due, int frame)> s_invokes =
            new List<(MonoBehaviour, string, double, int)>();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine is null) return null;
            if (!owner._gameObject.IsLive)
            {
                ReportInactiveCoroutine(owner);
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            (owner._routines ??= new List<Coroutine>()).Add(co);
            s_coroutines.Add(co);
            co.Step();
            return co;
        }

        internal static void ReportInactiveCoroutine(MonoBehaviour owner) =>
            Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");

        static void StopAll(MonoBehaviour mb)
        {
            if (mb._routines is null || mb._routines.Count == 0) return;
            foreach (Coroutine c in mb._routines.ToArray()) c.Stop();
        }

        static void RunCoroutines()
        {
            for (int i = 0, n = s_coroutines.Count; i < n; i++)
            {
                Coroutine co = s_coroutines[i];
                if (co._done) continue;
                MonoBehaviour owner = co._owner;
                if (owner._destroyed || !owner._gameObject.IsLive)
                {
                    co.Stop();
                    continue;
                }
                if (co.Ready()) co.Step();
            }
            s_coroutines.RemoveAll(c => c._done);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay) =>
            s_invokes.Add((owner, method, Time.s_time + Math.Max(0f, delay), Time.s_frameCount));

        static void RunInvokes()
        {
            if (s_invokes.Count == 0) return;
            var due = new List<(MonoBehaviour owner, string method)>();
            for (int i = s_invokes.Count - 1; i >= 0; i--)
            {
                var call = s_invokes[i];
                if (call.owner._destroyed)
                {
                    s_invokes.RemoveAt(i);
                }
                else if (Time.s_frameCount > call.frame && Time.s_time + 1e-6 >= call.due)
                {
                    s_invokes.RemoveAt(i);
                    due.Insert(0, (call.owner, call.method));
                }
            }
            foreach (var (owner, method) in due)
            {
                if (owner._destroyed || !owner._gameObject.IsLive) continue;
                var mi = Messages.ByName(owner.GetType(), method);
                if (mi is null)
                {
                    Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called.");
                    continue;
                }
                Messages.InvokeByName(mi, owner, null, false);
            }
        }

        // ---- Destruction ----

        static readonly List<(Object obj, double due)> s_pendingDestroy = new List<(Object, double)>();

        internal static void Destroy(Object obj, float delay)
        {
            if (ReferenceEquals(obj, null) || obj._destroyed) return;
            s_pendingDestroy.Add((obj, delay > 0f ? Time.s_time + delay : double.NegativeInfinity));
        }

        static void RunDestroys()
        {
            if (s_pendingDestroy.Count == 0) return;
            var now = new List<Object>();
            for (int i = 0; i < s_pendingDestroy.Count; i++)
            {
                var (obj, due) = s_pendingDestroy[i];
                if (obj._destroyed || Time.s_time + 1e-6 >= due)
                {
                    now.Add(obj);
                    s_pendingDestroy.RemoveAt(i--);
                }
            }
            foreach (Object obj in now) DestroyNow(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyTree(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        static void Collect(Transform t, List<GameObject> into)
        {
            into.Add(t._gameObject);
            foreach (Transform child in t._children) Collect(child, into);
        }

        // OnDisable for what was enabled, OnDestroy for what had awoken, then the whole hierarchy is gone.
        static void DestroyTree(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go._transform, all);
            foreach (GameObject g in all)
            {
                foreach (Component c in g._components.ToArray())
                {
                    if (!(c is Behaviour b) || c._destroyed) continue;
                    if (b._enableSent)
                    {
                        b._enableSent = false;
                        if (b._messages.OnDisable is not null) Send(b, b._messages.OnDisable);
                    }
                    if (b is MonoBehaviour mb) StopAll(mb);
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g._components.ToArray())
                {
                    if (c is Behaviour b && b._awoken && !c._destroyed && b._messages.OnDestroy is not null) Send(b, b._messages.OnDestroy);
                }
            }
            foreach (GameObject g in all)
            {
                g._destroyed = true;
                foreach (Component c in g._components) c._destroyed = true;
            }
            Transform t = go._transform;
            t._parent?._children.Remove(t);
            t._parent = null;
            HierarchyChanged();
            StructureChanged();
            s_listsDirty = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                if (b._enableSent)
                {
                    b._enableSent = false;
                    if (b._messages.OnDisable is not null) Send(b, b._messages.OnDisable);
                }
                if (b is MonoBehaviour mb) StopAll(mb);
                if (b._awoken && b._messages.OnDestroy is not null) Send(b, b._messages.OnDestroy);
            }
            c._destroyed = true;
            c._gameObject._components.Remove(c);
            StructureChanged();
            s_listsDirty = true;
        }

        // Every top-level object goes (and those under it); objects flagged DontSave stay unless all is true.
        static void DestroyAll(bool all)
        {
            foreach (GameObject go in Objects.ToArray())
            {
                if (go._destroyed || go._transform._parent is not null) continue;
                if (!all && (go.hideFlags & HideFlags.DontSave) == HideFlags.DontSave) continue;
                DestroyTree(go);
            }
        }

        // ---- Scenes ----

        internal static string ActiveScene => s_activeScene;

        internal static int SceneIndex(string name)
        {
            for (int i = 0; i < s_scenes.Count; i++)
            {
                if (s_scenes[i].name == name) return i;
            }
            return -1;
        }

        internal static string SceneName(int index) => index >= 0 && index < s_scenes.Count ? s_scenes[index].name : null;

        internal static void RequestSceneLoad(string name)
        {
            if (name is null || SceneIndex(name) < 0)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            // Outside a frame the scene loads at once, unlike Unity, whose SceneManager.LoadScene
            // completes only on the next frame. Inside a frame it loads after that frame's
            // destroys.
            if (s_inFrame) s_pendingScene = name;
            else LoadSceneNow(name);
        }

        // Destroys the scene's objects, runs the set-up with Awake/OnEnable held back, then sends them object by object.
        static void LoadSceneNow(string name)
        {
            int index = SceneIndex(name);
            if (index < 0)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            DestroyAll(false);
            Compact(true);
            s_activeScene = name;
            FirstFrameDue = true;
            Time.s_levelLoadTime = Time.s_time;
            Deferring = true;
            try
            {
                s_scenes[index].setup();
            }
            finally
            {
                Deferring = false;
            }
            HierarchyChanged();
            GameObject[] created = Objects.ToArray();
            foreach (GameObject go in created)
            {
                if (!go.IsLive) continue;
                foreach (Component c in go._components.ToArray())
                {
                    if (!go.IsLive) break;
                    if (c is Behaviour b) AwakeAndEnable(b);
                }
            }
        }

        // ---- Output ----

        internal static void WriteLine(string message)
        {
            string line = "[t=" + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + "] " + message;
            Console.Out.WriteLine(line);
            Log.Add(line);
            if (Log.Count > LogKeep * 2) Log.RemoveRange(0, Log.Count - LogKeep);
        }

        internal static void LogException(Exception e)
        {
            // Only the exception type, its message and the throwing method are written, without
            // the stack trace Unity records with each logged exception.
            string where = e.TargetSite is not null ? " (in " + e.TargetSite.DeclaringType?.Name + "." + e.TargetSite.Name + ")" : "";
            WriteLine(e.GetType().Name + ": " + e.Message + where);
        }
    }
}
