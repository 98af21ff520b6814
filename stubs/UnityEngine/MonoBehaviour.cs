// Stand-in for UnityEngine's MonoBehaviour and coroutines: messages (Awake, OnEnable, Start, Update,
// OnDisable, ...) found by reflection, private methods too; StartCoroutine runs at once up to the
// first yield, then EngineLoop resumes it after its YieldInstruction (null, WaitForSeconds,
// WaitForFixedUpdate, WaitForEndOfFrame, or another Coroutine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal static List<Coroutine> running = new List<Coroutine>();
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal object wait;
        internal int frame;
        internal float resumeAt;
        internal bool done;

        internal void Advance()
        {
            if (done) return;
            bool more;
            // An exception thrown by the routine stops the coroutine and is rethrown to whoever
            // advanced it, whether that is StartCoroutine or the engine loop; Unity instead logs a
            // coroutine's exception and carries on.
            try { more = routine.MoveNext(); }
            catch { Stop(); throw; }
            if (!more || done) { Stop(); return; }
            wait = routine.Current;
            frame = Time.frameCount;
            WaitForSeconds ws = wait as WaitForSeconds;
            if (ws != null) resumeAt = Time.time + ws.seconds;
        }

        internal void Stop()
        {
            done = true;
            running.Remove(this);
        }

        bool ReadyAfterUpdate()
        {
            if (wait is WaitForEndOfFrame || wait is WaitForFixedUpdate) return false;
            if (wait is Coroutine) return ((Coroutine)wait).done;
            if (frame >= Time.frameCount) return false;
            return !(wait is WaitForSeconds) || Time.time >= resumeAt;
        }

        internal static void ResumeFixed() { Resume(1); }
        internal static void ResumeUpdate() { Resume(0); }
        internal static void ResumeEndOfFrame() { Resume(2); }

        static void Resume(int phase)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done) continue;
                bool ready = phase == 0 ? c.ReadyAfterUpdate() : phase == 1 ? c.wait is WaitForFixedUpdate : c.wait is WaitForEndOfFrame;
                if (ready) c.Advance();
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal static List<MonoBehaviour> all = new List<MonoBehaviour>();
        static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal bool awoken, started, notified;

        internal override void EnabledChanged()
        {
            if (!awoken || !gameObject.activeInHierarchy) return;
            if (m_Enabled && !notified) { notified = true; Call("OnEnable"); }
            else if (!m_Enabled && notified) { notified = false; Call("OnDisable"); }
        }

        internal void Activate()
        {
            if (!awoken) { awoken = true; Call("Awake"); }
            if (m_Enabled && !notified && !destroyed && gameObject.activeInHierarchy) { notified = true; Call("OnEnable"); }
        }

        internal void Deactivate()
        {
            StopAllCoroutines();
            if (notified) { notified = false; Call("OnDisable"); }
        }

        internal static MethodInfo FindMethod(Type type, string name, bool withArg)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + withArg;
            MethodInfo found;
            if (methods.TryGetValue(key, out found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int n = m.GetParameters().Length;
                    if (m.Name != name || n > 1 || m.IsGenericMethodDefinition) continue;
                    if (found == null || n == (withArg ? 1 : 0)) found = m;
                }
            }
            methods[key] = found;
            return found;
        }

        internal object Run(MethodInfo m, object arg)
        {
            object[] args = null;
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 1)
            {
                Type pt = ps[0].ParameterType;
                args = new object[] { arg == null && pt.IsValueType ? Activator.CreateInstance(pt) : arg };
            }
            try { return m.Invoke(this, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); return null; }
        }

        // Sends a message; false when this behaviour has no such method.
        internal bool Call(string name, object arg = null, bool withArg = false)
        {
            MethodInfo m = FindMethod(GetType(), name, withArg);
            if (m == null) return false;
            IEnumerator routine = Run(m, arg) as IEnumerator;
            if (routine != null) StartCoroutine(routine);
            return true;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Begin(routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo m = FindMethod(GetType(), methodName, value != null);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Begin((IEnumerator)Run(m, value), methodName);
        }

        Coroutine Begin(IEnumerator routine, string methodName)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.owner = this;
            c.routine = routine;
            c.methodName = methodName;
            Coroutine.running.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in Coroutine.running.ToArray())
                if (ReferenceEquals(c.owner, this) && c.methodName == methodName) c.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Coroutine.running.ToArray())
                if (ReferenceEquals(c.owner, this)) c.Stop();
        }
    }
}
