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
        public bool didAwake => Awoken;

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

        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }
        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.Root == routine); }
        public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

        /// <summary>
        /// Unity's InvokeRepeating, CancelInvoke and StartCoroutine by name are absent here.
        /// </summary>
        public void Invoke(string methodName, float time) { Timers.Add(this, methodName, time, -1f); }
    }
}
