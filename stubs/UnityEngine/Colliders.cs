// Stand-in for the Unity engine: Collider, BoxCollider and CapsuleCollider, each a box turned with its transform (kept also as its world-space axis-aligned bounds). Not Unity's code; written from the game's calls.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        static int s_nextId;

        [SerializeField] bool _enabled = true;
        [SerializeField] bool _isTrigger;

        internal readonly int _id = ++s_nextId;
        internal int _paramVersion;
        int _boxStamp = -1, _boxParam = -1;
        Transform _boxTransform;
        internal Vector3 _min, _max;
        // The turned box: its centre, the transform's axes (scaled) and the local half size along each.
        internal Vector3 _boxCenter, _axisX, _axisY, _axisZ, _halfSize;
        int _bodyVersion = -1;
        Rigidbody _body;
        internal Rigidbody _stepBody;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public bool isTrigger
        {
            get => _isTrigger;
            set => _isTrigger = value;
        }

        // The Rigidbody on this object or the nearest parent that has one.
        public Rigidbody attachedRigidbody
        {
            get
            {
                if (_bodyVersion != Host.StructureVersion)
                {
                    _body = null;
                    for (Transform t = transform; t is not null && _body is null; t = t._parent)
                    {
                        _body = t._gameObject.GetComponent<Rigidbody>();
                    }
                    _bodyVersion = Host.StructureVersion;
                }
                return _body;
            }
        }

        internal virtual void LocalBox(out Vector3 center, out Vector3 halfSize)
        {
            center = Vector3.zero;
            halfSize = Vector3.zero;
        }

        // Brings the turned box and _min/_max up to date: the bounds of the local box's corners taken through the transform.
        internal void UpdateBox()
        {
            Transform t = _gameObject._transform;
            if (!t._dirty && t._stamp == _boxStamp && _boxParam == _paramVersion && ReferenceEquals(t, _boxTransform)) return;
            LocalBox(out Vector3 c, out Vector3 h);
            Affine m = t.LocalToWorld;
            Vector3 p = m.MultiplyPoint(c);
            float ex = Math.Abs(m.m00) * h.x + Math.Abs(m.m01) * h.y + Math.Abs(m.m02) * h.z;
            float ey = Math.Abs(m.m10) * h.x + Math.Abs(m.m11) * h.y + Math.Abs(m.m12) * h.z;
            float ez = Math.Abs(m.m20) * h.x + Math.Abs(m.m21) * h.y + Math.Abs(m.m22) * h.z;
            _min = new Vector3(p.x - ex, p.y - ey, p.z - ez);
            _max = new Vector3(p.x + ex, p.y + ey, p.z + ez);
            _boxCenter = p;
            _axisX = new Vector3(m.m00, m.m10, m.m20);
            _axisY = new Vector3(m.m01, m.m11, m.m21);
            _axisZ = new Vector3(m.m02, m.m12, m.m22);
            _halfSize = h;
            _boxStamp = t._stamp;
            _boxParam = _paramVersion;
            _boxTransform = t;
        }

        internal bool Contains(Vector3 p) =>
            p.x >= _min.x && p.x <= _max.x && p.y >= _min.y && p.y <= _max.y && p.z >= _min.z && p.z <= _max.z;
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 _center;
        [SerializeField] Vector3 _size = Vector3.one;

        public Vector3 center
        {
            get => _center;
            set { _center = value; _paramVersion++; }
        }

        public Vector3 size
        {
            get => _size;
            set { _size = value; _paramVersion++; }
        }

        internal override void LocalBox(out Vector3 center, out Vector3 halfSize)
        {
            center = _center;
            halfSize = new Vector3(Math.Abs(_size.x) * 0.5f, Math.Abs(_size.y) * 0.5f, Math.Abs(_size.z) * 0.5f);
        }
    }

    /// <summary>
    /// The capsule is kept only as the box around it. That box uses the radius on the two cross
    /// axes and half the height (at least the radius) along its direction, so a point near a
    /// rounded end counts as inside. Unity tests the capsule's real shape.
    /// </summary>
    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 _center;
        [SerializeField] float _radius = 0.5f;
        [SerializeField] float _height = 2f;
        [SerializeField] int _direction = 1;

        public Vector3 center
        {
            get => _center;
            set { _center = value; _paramVersion++; }
        }

        public float radius
        {
            get => _radius;
            set { _radius = value; _paramVersion++; }
        }

        public float height
        {
            get => _height;
            set { _height = value; _paramVersion++; }
        }

        // 0, 1, 2: the capsule's length along local x, y or z.
        public int direction
        {
            get => _direction;
            set { _direction = value; _paramVersion++; }
        }

        internal override void LocalBox(out Vector3 center, out Vector3 halfSize)
        {
            center = _center;
            float r = Math.Abs(_radius);
            float along = Math.Max(Math.Abs(_height) * 0.5f, r);
            halfSize = new Vector3(_direction == 0 ? along : r, _direction == 1 ? along : r, _direction == 2 ? along : r);
        }
    }
}
