// Stand-in for the Unity engine: plain box physics (raycasts, rigid bodies pushed out of solid boxes, friction on what they rest on, trigger messages where the turned boxes meet, collision messages), LayerMask, RaycastHit, Collision. Not Unity's code; written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };
        static int s_nextLayer = 8;

        int _mask;

        public static implicit operator int(LayerMask mask) => mask._mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { _mask = intVal };

        // The built-in layers by name; any other name gets the next free number from 8 on, kept for the process.
        public static int NameToLayer(string layerName)
        {
            if (layerName is null) return -1;
            if (s_layers.TryGetValue(layerName, out int layer)) return layer;
            // A name that is not built in gets the next number, from 8 up to 31, and the result is
            // -1 only once those run out, unlike Unity, where NameToLayer gives -1 for any name
            // not set up among the project's layers.
            if (s_nextLayer > 31) return -1;
            layer = s_nextLayer++;
            s_layers[layerName] = layer;
            return layer;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public struct RaycastHit
    {
        internal Vector3 _point, _normal;
        internal float _distance;
        internal Collider _collider;

        public Vector3 point => _point;

        public Vector3 normal => _normal;

        public float distance => _distance;

        public Collider collider => _collider;

        public Transform transform => _collider is not null ? _collider.transform : null;
    }

    public struct ContactPoint
    {
        internal Vector3 _point, _normal;
        internal Collider _otherCollider;

        public Vector3 point => _point;

        public Vector3 normal => _normal;

        public Collider otherCollider => _otherCollider;
    }

    // What a collider is told about the one it touches.
    public class Collision
    {
        internal Collider _collider;
        internal ContactPoint[] _contacts;

        public Collider collider => _collider;

        public Rigidbody rigidbody => _collider.attachedRigidbody;

        public GameObject gameObject => rigidbody is not null ? rigidbody.gameObject : _collider.gameObject;

        public Transform transform => gameObject.transform;

        public ContactPoint[] contacts => _contacts;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static Vector3 s_gravity = new Vector3(0f, -9.81f, 0f);
        static readonly bool[] s_ignore = new bool[32 * 32];

        public static Vector3 gravity
        {
            get => s_gravity;
            set => s_gravity = value;
        }

        // Layers that neither collide nor trigger each other (raycasts still see both).
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return;
            s_ignore[layer1 * 32 + layer2] = ignore;
            s_ignore[layer2 * 32 + layer1] = ignore;
        }

        static bool Ignored(int a, int b) => a >= 0 && a < 32 && b >= 0 && b < 32 && s_ignore[a * 32 + b];

        internal static void Reset()
        {
            s_gravity = new Vector3(0f, -9.81f, 0f);
            Array.Clear(s_ignore, 0, s_ignore.Length);
            s_pairs.Clear();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        // The nearest box along the ray within the distance and mask; boxes around the origin are not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            float len = direction.magnitude;
            if (len < 1e-12f) return false;
            Vector3 d = direction / len;
            float best = maxDistance;
            bool hit = false;
            var colliders = Host.Colliders;
            for (int i = 0, n = colliders.Count; i < n; i++)
            {
                Collider c = colliders[i];
                if (c._destroyed || !c.enabled || (layerMask & (1 << c._gameObject.layer)) == 0 || !c._gameObject.IsLive) continue;
                c.UpdateBox();
                if (c.Contains(origin)) continue;
                // The ray is tested against the world-axis box from _min to _max, and the normal
                // set below always lies along a world axis, unlike Unity, which tests the
                // collider's own turned shape and returns its true surface normal.
                if (!Slab(origin, d, c._min, c._max, out float t, out int axis) || t > best) continue;
                if (hit && t == best) continue;
                best = t;
                hit = true;
                Vector3 normal = Vector3.zero;
                if (axis == 0) normal.x = d.x > 0f ? -1f : 1f;
                else if (axis == 1) normal.y = d.y > 0f ? -1f : 1f;
                else normal.z = d.z > 0f ? -1f : 1f;
                hitInfo._collider = c;
                hitInfo._distance = t;
                hitInfo._point = origin + d * t;
                hitInfo._normal = normal;
            }
            return hit;
        }

        // Where the ray enters the box (t >= 0) and through which axis's face.
        static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float tNear, out int axis)
        {
            tNear = float.NegativeInfinity;
            axis = -1;
            float tFar = float.PositiveInfinity;
            for (int a = 0; a < 3; a++)
            {
                float oa = Get(o, a), da = Get(d, a), lo = Get(min, a), hi = Get(max, a);
                if (Math.Abs(da) < 1e-12f)
                {
                    if (oa < lo || oa > hi) return false;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tNear)
                {
                    tNear = t1;
                    axis = a;
                }
                if (t2 < tFar) tFar = t2;
                if (tNear > tFar) return false;
            }
            return axis >= 0 && tNear >= 0f;
        }

        // ---- The physics step, after the FixedUpdates of each fixed step ----

        sealed class Pair
        {
            public Collider a, b;
            public bool trigger;
            public int stamp;
        }

        enum Kind { TriggerEnter, TriggerStay, TriggerExit, CollisionEnter, CollisionStay, CollisionExit }

        static readonly Dictionary<long, Pair> s_pairs = new Dictionary<long, Pair>();
        static readonly List<Collider> s_active = new List<Collider>();
        static readonly List<(Kind kind, Collider a, Collider b)> s_events = new List<(Kind, Collider, Collider)>();
        static readonly List<long> s_stale = new List<long>();
        static int s_stepStamp;

        const float StepUp = 0.02f;
        const float TouchTolerance = 0.01f;
        // Above Unity's default of 0.6: the stand-in's boxes neither tip nor roll, and this stands for the speed a thrown box
        // loses to that when it lands.
        const float FrictionCoefficient = 2.5f;

        internal static void Step(float dt)
        {
            s_active.Clear();
            var colliders = Host.Colliders;
            for (int i = 0, n = colliders.Count; i < n; i++)
            {
                Collider c = colliders[i];
                if (c._destroyed || !c.enabled || !c._gameObject.IsLive) continue;
                Rigidbody rb = c.attachedRigidbody;
                c._stepBody = rb is not null && !rb._destroyed && rb._gameObject.IsLive ? rb : null;
                s_active.Add(c);
            }

            var bodies = Host.Bodies;
            for (int i = 0, n = bodies.Count; i < n; i++)
            {
                Rigidbody rb = bodies[i];
                rb._stepMove = Vector3.zero;
                rb._stepDynamic = !rb._destroyed && !rb.isKinematic && rb._gameObject.IsLive;
                if (rb._stepDynamic) rb.Integrate(dt);
            }

            PushOut();
            Contacts();
        }

        static bool InHierarchyOf(Transform t, Transform other)
        {
            for (Transform a = other; a is not null; a = a._parent)
            {
                if (ReferenceEquals(a, t)) return true;
            }
            for (Transform a = t; a is not null; a = a._parent)
            {
                if (ReferenceEquals(a, other)) return true;
            }
            return false;
        }

        static void PushOut()
        {
            for (int i = 0; i < s_active.Count; i++)
            {
                Collider c = s_active[i];
                Rigidbody rb = c._stepBody;
                if (rb is null || !rb._stepDynamic || c.isTrigger) continue;
                Transform bodyTransform = rb._gameObject._transform;
                for (int j = 0; j < s_active.Count; j++)
                {
                    Collider o = s_active[j];
                    if (ReferenceEquals(o, c) || o.isTrigger || ReferenceEquals(o._stepBody, rb)) continue;
                    if (Ignored(c._gameObject.layer, o._gameObject.layer)) continue;
                    c.UpdateBox();
                    o.UpdateBox();
                    // Overlap is judged on the world-axis bounds, so a turned box is pushed out as
                    // if it filled its enclosing box, unlike Unity, which resolves contacts on the
                    // colliders' real shapes.
                    if (!(c._min.x < o._max.x && o._min.x < c._max.x && c._min.y < o._max.y && o._min.y < c._max.y &&
                          c._min.z < o._max.z && o._min.z < c._max.z)) continue;
                    if (InHierarchyOf(bodyTransform, o._gameObject._transform)) continue;
                    Vector3 push = Separation(c, o, rb._stepMove);
                    // Only this body moves, by the whole overlap, whatever the masses; when two
                    // dynamic bodies meet, each is pushed in its own turn, unlike Unity, where
                    // they share the correction according to their masses.
                    bodyTransform.position += push;
                    float pl = push.magnitude;
                    if (pl > 0f)
                    {
                        Vector3 n = push / pl;
                        float vn = Vector3.Dot(rb._velocity, n);
                        if (vn < 0f)
                        {
                            // The speed into the surface is removed entirely, so nothing bounces,
                            // unlike Unity, which applies the bounciness of the colliders' physics
                            // materials.
                            rb._velocity -= n * vn;
                            // Friction acts only when the push points upward, that is, when
                            // resting on something below, unlike Unity, which also applies
                            // friction against walls and ceilings.
                            if (n.y > 0f) Friction(rb, -vn);
                        }
                    }
                }
            }
        }

        // Resting on what is below: the velocity along it loses FrictionCoefficient times the speed that the contact took
        // (Coulomb friction), down to a stop.
        static void Friction(Rigidbody rb, float normalSpeed)
        {
            Vector3 along = new Vector3(rb._velocity.x, 0f, rb._velocity.z);
            float speed = along.magnitude;
            if (speed > 0f) rb._velocity -= along * (Math.Min(speed, FrictionCoefficient * normalSpeed) / speed);
        }

        // The shortest way out of o along one axis, preferring axes along which the box was clear of o before this step's move,
        // and a small step up over the lowest ones.
        static Vector3 Separation(Collider c, Collider o, Vector3 moved)
        {
            Span<float> pen = stackalloc float[3];
            Span<float> sign = stackalloc float[3];
            Span<bool> wasClear = stackalloc bool[3];
            bool anyClear = false;
            for (int a = 0; a < 3; a++)
            {
                float cmin = Get(c._min, a), cmax = Get(c._max, a), omin = Get(o._min, a), omax = Get(o._max, a);
                float down = cmax - omin, up = omax - cmin;
                if (down < up) { pen[a] = down; sign[a] = -1f; }
                else { pen[a] = up; sign[a] = 1f; }
                float m = Get(moved, a);
                float before = Math.Min(cmax - m - omin, omax - (cmin - m));
                wasClear[a] = before <= 1e-5f;
                anyClear |= wasClear[a];
            }
            int axis = -1;
            // A body that sinks at most StepUp into the top of a box is lifted onto it; Unity's
            // rigid bodies have no such step, and only its CharacterController has a step offset.
            if ((!anyClear || wasClear[1]) && sign[1] > 0f && pen[1] <= StepUp) axis = 1;
            else
            {
                for (int a = 0; a < 3; a++)
                {
                    if (anyClear && !wasClear[a]) continue;
                    if (axis < 0 || pen[a] < pen[axis]) axis = a;
                }
            }
            Vector3 push = Vector3.zero;
            if (axis == 0) push.x = sign[0] * pen[0];
            else if (axis == 1) push.y = sign[1] * pen[1];
            else push.z = sign[2] * pen[2];
            return push;
        }

        static float Get(Vector3 v, int a) => a == 0 ? v.x : a == 1 ? v.y : v.z;

        static void Contacts()
        {
            int stamp = ++s_stepStamp;
            s_events.Clear();
            for (int i = 0; i < s_active.Count; i++)
            {
                Collider a = s_active[i];
                // Every live body counts here, kinematic ones too, so a non-trigger pair made of a
                // kinematic body and a static collider gets Collision messages, unlike Unity,
                // where such pairs send no collision messages.
                if (a._stepBody is null) continue;
                a.UpdateBox();
                for (int j = 0; j < s_active.Count; j++)
                {
                    Collider b = s_active[j];
                    if (i == j || (b._stepBody is not null && j < i)) continue;
                    if (ReferenceEquals(a._stepBody, b._stepBody) || ReferenceEquals(a._gameObject, b._gameObject)) continue;
                    if (Ignored(a._gameObject.layer, b._gameObject.layer)) continue;
                    b.UpdateBox();
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool overlap = trigger
                        ? a._min.x < b._max.x && b._min.x < a._max.x && a._min.y < b._max.y && b._min.y < a._max.y &&
                          a._min.z < b._max.z && b._min.z < a._max.z && BoxesMeet(a, b)
                        : a._min.x <= b._max.x + TouchTolerance && b._min.x <= a._max.x + TouchTolerance &&
                          a._min.y <= b._max.y + TouchTolerance && b._min.y <= a._max.y + TouchTolerance &&
                          a._min.z <= b._max.z + TouchTolerance && b._min.z <= a._max.z + TouchTolerance;
                    if (!overlap) continue;
                    long key = a._id < b._id ? ((long)a._id << 32) | (uint)b._id : ((long)b._id << 32) | (uint)a._id;
                    if (s_pairs.TryGetValue(key, out Pair p) && p.trigger == trigger)
                    {
                        p.stamp = stamp;
                        s_events.Add((trigger ? Kind.TriggerStay : Kind.CollisionStay, p.a, p.b));
                    }
                    else
                    {
                        if (p is not null) s_events.Add((p.trigger ? Kind.TriggerExit : Kind.CollisionExit, p.a, p.b));
                        s_pairs[key] = new Pair { a = a, b = b, trigger = trigger, stamp = stamp };
                        s_events.Add((trigger ? Kind.TriggerEnter : Kind.CollisionEnter, a, b));
                    }
                }
            }
            s_stale.Clear();
            foreach (var entry in s_pairs)
            {
                if (entry.Value.stamp != stamp) s_stale.Add(entry.Key);
            }
            foreach (long key in s_stale)
            {
                Pair p = s_pairs[key];
                s_pairs.Remove(key);
                if (p.a._destroyed || p.b._destroyed) continue;
                s_events.Add((p.trigger ? Kind.TriggerExit : Kind.CollisionExit, p.a, p.b));
            }
            for (int i = 0; i < s_events.Count; i++)
            {
                var (kind, a, b) = s_events[i];
                Deliver(kind, a, b);
                Deliver(kind, b, a);
            }
            s_events.Clear();
        }

        // Whether the two boxes, as they are turned, overlap: no axis among their faces' normals and the crosses of their edges
        // keeps them apart (separating axes).
        static bool BoxesMeet(Collider a, Collider b)
        {
            Vector3 d = b._boxCenter - a._boxCenter;
            for (int i = 0; i < 15; i++)
            {
                Vector3 axis = i < 3 ? Axis(a, i) : i < 6 ? Axis(b, i - 3) : Vector3.Cross(Axis(a, (i - 6) / 3), Axis(b, (i - 6) % 3));
                if (axis.sqrMagnitude < 1e-8f) continue;
                if (Math.Abs(Vector3.Dot(d, axis)) >= Reach(a, axis) + Reach(b, axis)) return false;
            }
            return true;
        }

        static Vector3 Axis(Collider c, int a) => a == 0 ? c._axisX : a == 1 ? c._axisY : c._axisZ;

        // Half the box's width along the axis (scaled by its length).
        static float Reach(Collider c, Vector3 axis) =>
            Math.Abs(Vector3.Dot(c._axisX, axis)) * c._halfSize.x + Math.Abs(Vector3.Dot(c._axisY, axis)) * c._halfSize.y +
            Math.Abs(Vector3.Dot(c._axisZ, axis)) * c._halfSize.z;

        // Sends the message about other to the scripts on self's object and, if different, on its rigid body's object.
        static void Deliver(Kind kind, Collider self, Collider other)
        {
            GameObject own = self._gameObject;
            Rigidbody rb = self.attachedRigidbody;
            GameObject bodyObject = rb is not null && !rb._destroyed ? rb._gameObject : null;
            bool toOwn = own.IsLive, toBody = bodyObject is not null && !ReferenceEquals(bodyObject, own) && bodyObject.IsLive;
            if (!toOwn && !toBody) return;
            object arg = other;
            if (kind >= Kind.CollisionEnter)
            {
                if (!HasReceiver(own, kind, toOwn) && !HasReceiver(bodyObject, kind, toBody)) return;
                arg = MakeCollision(self, other);
            }
            if (toOwn) Send(own, kind, arg);
            if (toBody) Send(bodyObject, kind, arg);
        }

        static bool HasReceiver(GameObject go, Kind kind, bool live)
        {
            if (!live) return false;
            foreach (Component c in go._components)
            {
                if (c is MonoBehaviour mb && Handler(mb._messages, kind) is not null) return true;
            }
            return false;
        }

        static Func<Component, object, object> Handler(Messages m, Kind kind)
        {
            switch (kind)
            {
                case Kind.TriggerEnter: return m.OnTriggerEnter;
                case Kind.TriggerStay: return m.OnTriggerStay;
                case Kind.TriggerExit: return m.OnTriggerExit;
                case Kind.CollisionEnter: return m.OnCollisionEnter;
                case Kind.CollisionStay: return m.OnCollisionStay;
                default: return m.OnCollisionExit;
            }
        }

        static void Send(GameObject go, Kind kind, object arg)
        {
            var comps = go._components;
            for (int i = 0; i < comps.Count; i++)
            {
                if (!(comps[i] is MonoBehaviour mb) || mb._destroyed) continue;
                var handler = Handler(mb._messages, kind);
                if (handler is not null) Host.Send(mb, handler, arg);
            }
        }

        static Collision MakeCollision(Collider self, Collider other)
        {
            self.UpdateBox();
            other.UpdateBox();
            Vector3 point = Vector3.zero, normal = Vector3.zero;
            float least = float.PositiveInfinity;
            // Builds a single contact at the centre of the overlap of the two world-axis boxes,
            // with the normal along the axis of least overlap, unlike Unity, which reports the
            // real contact points and surface normals.
            for (int a = 0; a < 3; a++)
            {
                float lo = Math.Max(Get(self._min, a), Get(other._min, a));
                float hi = Math.Min(Get(self._max, a), Get(other._max, a));
                float mid = (lo + hi) * 0.5f;
                if (a == 0) point.x = mid; else if (a == 1) point.y = mid; else point.z = mid;
                float overlap = hi - lo;
                if (overlap < least)
                {
                    least = overlap;
                    normal = Vector3.zero;
                    float side = (Get(self._min, a) + Get(self._max, a)) - (Get(other._min, a) + Get(other._max, a)) >= 0f ? 1f : -1f;
                    if (a == 0) normal.x = side; else if (a == 1) normal.y = side; else normal.z = side;
                }
            }
            return new Collision
            {
                _collider = other,
                _contacts = new[] { new ContactPoint { _point = point, _normal = normal, _otherCollider = other } }
            };
        }
    }
}
