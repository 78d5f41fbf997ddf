// Stand-in for the Unity engine: Component and Behaviour (enabled, the per-frame hook for the engine's own behaviours). Not Unity's code; written from the game's calls.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject._transform;

        public string tag
        {
            get => _gameObject.tag;
            set => _gameObject.tag = value;
        }

        internal override string GetName() => _gameObject is not null ? _gameObject.name : base.GetName();

        internal override void SetName(string value)
        {
            if (_gameObject is not null) _gameObject.name = value;
            else base.SetName(value);
        }

        public bool CompareTag(string tag) => _gameObject.CompareTag(tag);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => _gameObject.GetComponentInParent<T>(includeInactive);

        public void SendMessage(string methodName, SendMessageOptions options) => _gameObject.SendMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal bool _awoken, _enableSent, _started, _pendingStart;
        internal Messages _messages;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Host.EnabledChanged(this);
            }
        }

        // Called by the frame loop once a frame, after coroutines, on enabled behaviours of active scene objects.
        internal virtual void HostFrame(float deltaTime, float unscaledDeltaTime) { }
    }
}
