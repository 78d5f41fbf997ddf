// Stand-in for the Unity engine: Rigidbody (velocity, forces, gravity, drag; moved by the host's physics step). Not Unity's code; written from the game's calls.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public class Rigidbody : Component
    {
        [SerializeField] float _mass = 1f;
        [SerializeField] float _drag;
        [SerializeField] float _angularDrag = 0.05f;
        [SerializeField] bool _useGravity = true;
        [SerializeField] bool _isKinematic;
        [SerializeField] RigidbodyConstraints _constraints;

        internal Vector3 _velocity, _angularVelocity, _force;
        internal Vector3 _stepMove;
        internal bool _stepDynamic;

        public Vector3 velocity
        {
            get => _velocity;
            set => _velocity = value;
        }

        public Vector3 angularVelocity
        {
            get => _angularVelocity;
            set => _angularVelocity = value;
        }

        public float mass
        {
            get => _mass;
            set => _mass = Math.Max(1e-7f, value);
        }

        public float drag
        {
            get => _drag;
            set => _drag = Math.Max(0f, value);
        }

        public bool useGravity
        {
            get => _useGravity;
            set => _useGravity = value;
        }

        public bool isKinematic
        {
            get => _isKinematic;
            set => _isKinematic = value;
        }

        public RigidbodyConstraints constraints
        {
            get => _constraints;
            set => _constraints = value;
        }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);

        // Force and Acceleration act over the next physics step; Impulse and VelocityChange at once.
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (_isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: _force += force; break;
                case ForceMode.Acceleration: _force += force * _mass; break;
                case ForceMode.Impulse: _velocity += force / _mass; break;
                case ForceMode.VelocityChange: _velocity += force; break;
            }
        }

        // One physics step of a non-kinematic body: gravity, forces, drag, then the move and the turn.
        internal void Integrate(float dt)
        {
            Vector3 v = _velocity;
            if (_useGravity) v += Physics.gravity * dt;
            v += _force / _mass * dt;
            _force = Vector3.zero;
            v *= Math.Max(0f, 1f - _drag * dt);
            if ((_constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((_constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((_constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            _velocity = v;

            Vector3 w = _angularVelocity * Math.Max(0f, 1f - _angularDrag * dt);
            if ((_constraints & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((_constraints & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((_constraints & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
            _angularVelocity = w;

            Transform t = transform;
            _stepMove = v * dt;
            if (_stepMove.x != 0f || _stepMove.y != 0f || _stepMove.z != 0f) t.position += _stepMove;
            float speed = w.magnitude;
            if (speed > 1e-6f) t.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, w / speed) * t.rotation;
        }
    }
}
