// Stand-in for UnityEngine.MonoBehaviour: a plain stand-in written from this program's callers.
// Its life-cycle methods are found by name and called by LifeCycle / PlayerLoopRunner.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool Awoken;
        [NonSerialized] internal bool Started;
        [NonSerialized] internal bool EnableCalled;

        public bool useGUILayout { get; set; } = true;
        public bool didAwake => Awoken;
        public bool didStart => Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (IsDead || gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = LifeCycle.FindMethod(GetType(), methodName, value == null ? -1 : 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
            if (IsDead || !gameObject.activeInHierarchy) return null;
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }
        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.Root == routine); }
        public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.MethodName == methodName); }
        public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

        public void Invoke(string methodName, float time) { Timers.Add(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Timers.Add(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Timers.Cancel(this, null); }
        public void CancelInvoke(string methodName) { Timers.Cancel(this, methodName); }
        public bool IsInvoking() { return Timers.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return Timers.IsInvoking(this, methodName); }

        public static void print(object message) { Debug.Log(message); }
    }
}
