// Stand-in for UnityEngine.Behaviour: a plain stand-in written from this program's callers.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        [System.NonSerialized] private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb) LifeCycle.EnabledChanged(mb);
            }
        }

        /// <summary>
        /// Skips LifeCycle.EnabledChanged, which the enabled setter calls.
        /// </summary>
        internal void SetEnabledRaw(bool value) { _enabled = value; }

        public bool isActiveAndEnabled { get { return _enabled && !IsDead && gameObject != null && gameObject.activeInHierarchy; } }
    }
}
