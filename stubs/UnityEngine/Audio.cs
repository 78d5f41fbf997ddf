// Stand-in for the Unity engine: AudioClip and AudioSource (no sound output). Not Unity's code; written from the game's calls.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
        readonly float _length;

        // Stand-in constructor: a blank clip of that many seconds.
        public AudioClip(string name, float length) { this.name = name; _length = length; }

        public float length => _length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public AudioRolloffMode rolloffMode;
        [SerializeField] float _volume = 1f;
        [SerializeField] float _pitch = 1f;
        AudioClip _playing;
        bool _paused;
        double _time;

        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public float pitch { get => _pitch; set => _pitch = Mathf.Clamp(value, -3f, 3f); }
        public bool isPlaying => _playing != null && !_paused;
        public float time { get => (float)_time; set => _time = Math.Max(0f, value); }

        // Restarts the clip from its beginning, or resumes it when paused on the same clip.
        public void Play()
        {
            if (clip == null) return;
            if (!(_paused && _playing == clip)) _time = 0f;
            _playing = clip;
            _paused = false;
        }

        public void Stop() { _playing = null; _paused = false; _time = 0f; }
        public void Pause() { if (_playing != null) _paused = true; }
        public void UnPause() { _paused = false; }

        // "Play On Awake": a source with a clip starts when it is enabled in the scene.
        void OnEnable() { if (playOnAwake) Play(); }

        void OnDisable() => Stop();

        internal override void HostFrame(float deltaTime, float unscaledDeltaTime)
        {
            if (_playing == null || _paused) return;
            if (clip != _playing) { Stop(); return; }
            _time += unscaledDeltaTime * Math.Abs(_pitch);
            float length = _playing.length;
            if (_time + 1e-6 < length) return;
            if (loop && length > 0f) _time %= length;
            else Stop();
        }
    }
}
