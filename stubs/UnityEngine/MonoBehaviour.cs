// Stand-in for the Unity engine: MonoBehaviour (coroutines, Invoke), Coroutine, YieldInstruction, WaitForSeconds. Not Unity's code; written from the game's calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> _routines;

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine, null);

        // Starts the method of that name (private too) with an optional argument; StopCoroutine(name) stops these.
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var method = Messages.ByName(GetType(), methodName);
            if (method is null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            if (!_gameObject.IsLive)
            {
                Host.ReportInactiveCoroutine(this);
                return null;
            }
            var routine = Messages.InvokeByName(method, this, value, value is not null) as IEnumerator;
            if (routine is null) return null;
            return Host.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName)
        {
            if (_routines is null) return;
            foreach (Coroutine c in _routines.ToArray())
            {
                if (c._methodName == methodName) c.Stop();
            }
        }

        public void StopAllCoroutines()
        {
            if (_routines is null) return;
            foreach (Coroutine c in _routines.ToArray()) c.Stop();
        }

        // Calls the method of that name after the delay in scaled seconds.
        public void Invoke(string methodName, float time) => Host.AddInvoke(this, methodName, time);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly string _methodName;
        internal readonly List<IEnumerator> _stack = new List<IEnumerator>(2);
        internal bool _done;
        internal int _yieldFrame;
        internal double _resumeAt;
        internal Coroutine _waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            _owner = owner;
            _methodName = methodName;
            _stack.Add(routine);
        }

        internal void Stop()
        {
            if (_done) return;
            _done = true;
            _owner._routines?.Remove(this);
        }

        internal bool Ready()
        {
            if (_waitFor is not null) return _waitFor._done;
            return Time.s_frameCount > _yieldFrame && Time.s_time + 1e-6 >= _resumeAt;
        }

        // Runs the routine up to its next yield.
        internal void Step()
        {
            _waitFor = null;
            while (!_done)
            {
                IEnumerator top = _stack[_stack.Count - 1];
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Host.LogException(e);
                    Stop();
                    return;
                }
                if (!more)
                {
                    _stack.RemoveAt(_stack.Count - 1);
                    if (_stack.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                _yieldFrame = Time.s_frameCount;
                _resumeAt = 0;
                switch (current)
                {
                    case WaitForSeconds w:
                        _resumeAt = (Time.s_inFixed ? Time.s_fixedTime : Time.s_time) + w._seconds;
                        return;
                    case Coroutine c:
                        if (!c._done) _waitFor = c;
                        return;
                    case IEnumerator nested:
                        _stack.Add(nested);
                        continue;
                    default:
                        // Any other yielded value, null included, resumes only on a later frame
                        // because Ready needs the frame count to pass _yieldFrame, unlike Unity,
                        // where a yielded WaitForEndOfFrame resumes at the end of the same frame.
                        return;
                }
            }
        }
    }
}
