// Stand-in for the Unity engine: MonoBehaviour with coroutines and Invoke, and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<KeyValuePair<string, float[]>> invokes = new List<KeyValuePair<string, float[]>>();
        internal bool awoken, started;

        public bool useGUILayout = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine(routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string method) { return StartCoroutine((IEnumerator)PlayerLoop.Call(this, method, null)); }
        /// <summary>
        /// Compares the method name with the type name of each routine object, unlike Unity, which
        /// stops only the coroutines started by StartCoroutine with that name.
        /// </summary>
        public void StopCoroutine(string method) { coroutines.RemoveAll(c => c.Name == method); }
        public void StopCoroutine(IEnumerator routine) { coroutines.RemoveAll(c => c.Root == routine); }
        public void StopCoroutine(Coroutine routine) { coroutines.Remove(routine); }
        public void StopAllCoroutines() { coroutines.Clear(); }

        public void Invoke(string method, float time) { invokes.Add(new KeyValuePair<string, float[]>(method, new[] { Time.time + time, -1f })); }
        public void InvokeRepeating(string method, float time, float repeatRate)
        {
            invokes.Add(new KeyValuePair<string, float[]>(method, new[] { Time.time + time, repeatRate }));
        }
        public void CancelInvoke() { invokes.Clear(); }
        public void CancelInvoke(string method) { invokes.RemoveAll(i => i.Key == method); }

        public static void print(object message) { Debug.Log(message); }

        internal void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (inv.Value[0] > Time.time || !invokes.Contains(inv)) continue;
                if (inv.Value[1] < 0) invokes.Remove(inv); else inv.Value[0] += Math.Max(inv.Value[1], 0.0001f);
                PlayerLoop.Call(this, inv.Key, null);
            }
        }
        internal void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!coroutines.Contains(co) || !co.Ready()) continue;
                // as in Unity, an exception ends its coroutine and is logged; the frame goes on
                try { co.Step(); }
                catch (Exception e) { Debug.LogException(e); co.Abort(); }
            }
            coroutines.RemoveAll(c => c.Done);
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _wait;
        private float _until;
        internal readonly IEnumerator Root;
        internal string Name { get { return Root.GetType().Name; } }
        internal bool Done { get { return _stack.Count == 0; } }

        internal Coroutine(IEnumerator routine)
        {
            Root = routine;
            if (routine != null) _stack.Push(routine);
        }

        internal void Abort() { _stack.Clear(); }

        internal bool Ready()
        {
            if (_wait is WaitForSeconds) return Time.time >= _until;
            if (_wait is WWW) return ((WWW)_wait).isDone;
            if (_wait is Coroutine) return ((Coroutine)_wait).Done;
            if (_wait is AsyncOperation) return ((AsyncOperation)_wait).isDone;
            // Any other yielded value, WaitForEndOfFrame and null included, resumes at the next
            // frame's coroutine pass, unlike Unity, which resumes WaitForEndOfFrame later in the
            // same frame, after rendering.
            return true;
        }

        internal void Step()
        {
            while (_stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                if (!top.MoveNext())
                {
                    _stack.Pop();
                    continue;
                }
                _wait = top.Current;
                if (_wait is IEnumerator)
                {
                    _stack.Push((IEnumerator)_wait);
                    _wait = null;
                    continue;
                }
                if (_wait is WaitForSeconds) _until = Time.time + ((WaitForSeconds)_wait).seconds;
                return;
            }
        }
    }
}
