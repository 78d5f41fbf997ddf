// Stand-in for the Unity engine: Transform (hierarchy, local and world placement) and RectTransform. Not Unity's code; written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        static int s_stamp;

        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        // World placement, recomputed when dirty; a dirty transform has only dirty descendants.
        internal bool _dirty = true;
        internal int _stamp;
        Affine _localToWorld, _worldToLocal;
        bool _inverseValid;
        Quaternion _rotation = Quaternion.identity;
        Vector3 _lossyScale = Vector3.one;

        internal void MarkDirty()
        {
            if (_dirty) return;
            _dirty = true;
            _stamp = ++s_stamp;
            for (int i = 0; i < _children.Count; i++) _children[i].MarkDirty();
        }

        void Ensure()
        {
            if (!_dirty) return;
            Affine local = Affine.TRS(_localPosition, _localRotation, _localScale);
            if (_parent is null)
            {
                _localToWorld = local;
                _rotation = _localRotation;
                _lossyScale = _localScale;
            }
            else
            {
                _parent.Ensure();
                _localToWorld = Affine.Multiply(_parent._localToWorld, local);
                _rotation = _parent._rotation * _localRotation;
                Vector3 ps = _parent._lossyScale;
                _lossyScale = new Vector3(ps.x * _localScale.x, ps.y * _localScale.y, ps.z * _localScale.z);
            }
            _inverseValid = false;
            _dirty = false;
        }

        internal Affine LocalToWorld
        {
            get { Ensure(); return _localToWorld; }
        }

        Affine WorldToLocal
        {
            get
            {
                Ensure();
                if (!_inverseValid)
                {
                    _worldToLocal = _localToWorld.Inverse();
                    _inverseValid = true;
                }
                return _worldToLocal;
            }
        }

        static Quaternion Normalize(Quaternion q)
        {
            float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m < 1e-12f ? Quaternion.identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        public Vector3 position
        {
            get { Ensure(); return new Vector3(_localToWorld.tx, _localToWorld.ty, _localToWorld.tz); }
            set
            {
                _localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
                MarkDirty();
            }
        }

        public Vector3 localPosition
        {
            get => _localPosition;
            set { _localPosition = value; MarkDirty(); }
        }

        public Quaternion rotation
        {
            get { Ensure(); return _rotation; }
            set
            {
                _localRotation = Normalize(_parent is null ? value : Quaternion.Inverse(_parent.rotation) * value);
                MarkDirty();
            }
        }

        public Quaternion localRotation
        {
            get => _localRotation;
            set { _localRotation = Normalize(value); MarkDirty(); }
        }

        public Vector3 localScale
        {
            get => _localScale;
            set { _localScale = value; MarkDirty(); }
        }

        public Vector3 lossyScale
        {
            get { Ensure(); return _lossyScale; }
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 right => rotation * Vector3.right;

        public Vector3 up => rotation * Vector3.up;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, _parent)) return;
            for (Transform a = parent; a is not null; a = a._parent)
            {
                if (ReferenceEquals(a, this)) return;
            }
            bool wasLive = _gameObject.IsLive;
            Vector3 wp = default, ws = default;
            Quaternion wr = default;
            if (worldPositionStays)
            {
                wp = position;
                wr = rotation;
                ws = lossyScale;
            }
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
            if (worldPositionStays)
            {
                if (parent is null)
                {
                    _localPosition = wp;
                    _localRotation = wr;
                    _localScale = ws;
                }
                else
                {
                    _localPosition = parent.InverseTransformPoint(wp);
                    _localRotation = Normalize(Quaternion.Inverse(parent.rotation) * wr);
                    Vector3 ps = parent.lossyScale;
                    _localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                }
            }
            MarkDirty();
            Host.HierarchyChanged();
            Host.StructureChanged();
            bool nowLive = _gameObject.IsLive;
            if (wasLive != nowLive) Host.LiveChanged(_gameObject, nowLive);
        }

        static float Div(float a, float b) => Math.Abs(b) < 1e-12f ? a : a / b;

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t._parent is not null) t = t._parent;
                return t;
            }
        }

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        // The child at that path ("a/b"), inactive ones included.
        public Transform Find(string n)
        {
            if (n is null) return null;
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform child in t._children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next is null) return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string n) => Find(n);

        /// <summary>
        /// Walks a copy of the children taken when enumeration starts, so reparenting or removing
        /// children inside the loop skips none of them; Unity's enumerator reads the live child
        /// list by index, where detaching children mid-loop skips some.
        /// </summary>
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public Vector3 TransformPoint(Vector3 p) => LocalToWorld.MultiplyPoint(p);

        public Vector3 InverseTransformPoint(Vector3 p) => WorldToLocal.MultiplyPoint(p);

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        // Moves along the object's own axes, as Unity's default Space.Self.
        public void Translate(Vector3 translation) => position += TransformDirection(translation);

        public void Translate(Vector3 translation, Space relativeTo) =>
            position += relativeTo == Space.World ? translation : TransformDirection(translation);

        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));

        // Turns about an axis of the object's own, by degrees.
        public void Rotate(Vector3 axis, float angle) => localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition { get; set; }

        // The rectangle around the pivot at the centre.
        public Rect rect => new Rect(-0.5f * sizeDelta.x, -0.5f * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    // A 3x4 affine matrix: rotation and scale in m, translation in t.
    internal struct Affine
    {
        public float m00, m01, m02, m10, m11, m12, m20, m21, m22, tx, ty, tz;

        public static Affine TRS(Vector3 p, Quaternion q, Vector3 s)
        {
            float x = q.x, y = q.y, z = q.z, w = q.w;
            float xx = x * x, yy = y * y, zz = z * z, xy = x * y, xz = x * z, yz = y * z, wx = w * x, wy = w * y, wz = w * z;
            return new Affine
            {
                m00 = (1f - 2f * (yy + zz)) * s.x, m01 = 2f * (xy - wz) * s.y, m02 = 2f * (xz + wy) * s.z,
                m10 = 2f * (xy + wz) * s.x, m11 = (1f - 2f * (xx + zz)) * s.y, m12 = 2f * (yz - wx) * s.z,
                m20 = 2f * (xz - wy) * s.x, m21 = 2f * (yz + wx) * s.y, m22 = (1f - 2f * (xx + yy)) * s.z,
                tx = p.x, ty = p.y, tz = p.z
            };
        }

        public static Affine Multiply(in Affine a, in Affine b) => new Affine
        {
            m00 = a.m00 * b.m00 + a.m01 * b.m10 + a.m02 * b.m20,
            m01 = a.m00 * b.m01 + a.m01 * b.m11 + a.m02 * b.m21,
            m02 = a.m00 * b.m02 + a.m01 * b.m12 + a.m02 * b.m22,
            m10 = a.m10 * b.m00 + a.m11 * b.m10 + a.m12 * b.m20,
            m11 = a.m10 * b.m01 + a.m11 * b.m11 + a.m12 * b.m21,
            m12 = a.m10 * b.m02 + a.m11 * b.m12 + a.m12 * b.m22,
            m20 = a.m20 * b.m00 + a.m21 * b.m10 + a.m22 * b.m20,
            m21 = a.m20 * b.m01 + a.m21 * b.m11 + a.m22 * b.m21,
            m22 = a.m20 * b.m02 + a.m21 * b.m12 + a.m22 * b.m22,
            tx = a.m00 * b.tx + a.m01 * b.ty + a.m02 * b.tz + a.tx,
            ty = a.m10 * b.tx + a.m11 * b.ty + a.m12 * b.tz + a.ty,
            tz = a.m20 * b.tx + a.m21 * b.ty + a.m22 * b.tz + a.tz
        };

        public Vector3 MultiplyPoint(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + tx,
            m10 * p.x + m11 * p.y + m12 * p.z + ty,
            m20 * p.x + m21 * p.y + m22 * p.z + tz);

        public Affine Inverse()
        {
            double c00 = (double)m11 * m22 - (double)m12 * m21;
            double c01 = (double)m02 * m21 - (double)m01 * m22;
            double c02 = (double)m01 * m12 - (double)m02 * m11;
            double c10 = (double)m12 * m20 - (double)m10 * m22;
            double c11 = (double)m00 * m22 - (double)m02 * m20;
            double c12 = (double)m02 * m10 - (double)m00 * m12;
            double c20 = (double)m10 * m21 - (double)m11 * m20;
            double c21 = (double)m01 * m20 - (double)m00 * m21;
            double c22 = (double)m00 * m11 - (double)m01 * m10;
            double det = m00 * c00 + m01 * c10 + m02 * c20;
            if (Math.Abs(det) < 1e-30) return default;
            double k = 1.0 / det;
            var r = new Affine
            {
                m00 = (float)(c00 * k), m01 = (float)(c01 * k), m02 = (float)(c02 * k),
                m10 = (float)(c10 * k), m11 = (float)(c11 * k), m12 = (float)(c12 * k),
                m20 = (float)(c20 * k), m21 = (float)(c21 * k), m22 = (float)(c22 * k)
            };
            r.tx = -(r.m00 * tx + r.m01 * ty + r.m02 * tz);
            r.ty = -(r.m10 * tx + r.m11 * ty + r.m12 * tz);
            r.tz = -(r.m20 * tx + r.m21 * ty + r.m22 * tz);
            return r;
        }
    }
}
