// Stand-in for the Unity engine: Animator and the small controller the scene gives it. Not Unity's code; written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorStateInfo
    {
        readonly string _name;
        readonly float _time;

        internal AnimatorStateInfo(string name, float time) { _name = name; _time = time; }

        public float normalizedTime => _time;
        public bool IsName(string name) => _name != null && (name == _name || name == "Base Layer." + _name);
    }

    // Stand-in only: states with a length in seconds (the first added is the entry state) and
    // transitions taken when a bool parameter is true, or, without a condition, when the state's time has run out.
    public class AnimatorController : Object
    {
        internal readonly List<AnimatorControllerParameter> Parameters = new List<AnimatorControllerParameter>();
        internal readonly Dictionary<string, float> Lengths = new Dictionary<string, float>();
        internal readonly List<(string from, string to, string condition)> Transitions = new List<(string, string, string)>();
        internal string Entry;

        public void AddParameter(string name, AnimatorControllerParameterType type) =>
            Parameters.Add(new AnimatorControllerParameter { name = name, type = type });

        public void AddState(string name, float length)
        {
            Lengths[name] = length;
            Entry ??= name;
        }

        public void AddTransition(string from, string to, string condition = null) => Transitions.Add((from, to, condition));
    }

    public class Animator : Behaviour
    {
        [SerializeField] AnimatorController _controller;
        AnimatorController _running;
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        string _state;
        double _time;

        public AnimatorController runtimeAnimatorController
        {
            get => _controller;
            set { _controller = value; _running = null; Sync(); }
        }

        // A fresh start in the entry state with default parameters, for a new controller or a copied animator.
        void Sync()
        {
            if (_running == _controller) return;
            _running = _controller;
            _bools.Clear();
            _floats.Clear();
            _state = _controller?.Entry;
            _time = 0f;
        }

        public AnimatorControllerParameter[] parameters =>
            _controller == null ? new AnimatorControllerParameter[0] : _controller.Parameters.ToArray();

        public void SetBool(string name, bool value) { Sync(); _bools[name] = value; }
        public bool GetBool(string name) { Sync(); return _bools.TryGetValue(name, out bool v) && v; }
        public void SetFloat(string name, float value) { Sync(); _floats[name] = value; }
        public float GetFloat(string name) { Sync(); return _floats.TryGetValue(name, out float v) ? v : 0f; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Sync();
            // A state name the controller lacks is ignored silently here, whereas Unity logs a
            // warning that the state could not be found.
            if (_controller == null || !_controller.Lengths.ContainsKey(stateName)) return;
            if (!float.IsNegativeInfinity(normalizedTime)) _time = normalizedTime;
            else if (_state != stateName) _time = 0f;
            _state = stateName;
        }

        /// <summary>
        /// The layer index is ignored because this stub keeps a single layer; Unity reports the
        /// state of the layer asked for.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Sync();
            return new AnimatorStateInfo(_state, (float)_time);
        }

        internal override void HostFrame(float deltaTime, float unscaledDeltaTime)
        {
            Sync();
            if (_state == null) return;
            float length = _controller.Lengths[_state];
            _time += length > 0f ? deltaTime / length : 1f;
            foreach (var t in _controller.Transitions)
            {
                if (t.from != _state) continue;
                if (t.condition == null ? _time + 1e-6 >= 1.0 : GetBool(t.condition))
                {
                    // The state switches at once with no blend, unlike Unity, whose transitions
                    // blend over their duration.
                    _state = t.to;
                    _time = 0f;
                    break;
                }
            }
        }
    }
}
