// Stand-in for UnityEngine.EventSystems.BaseInputModule: a plain stand-in written from this program's callers.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// input returns the override, or else a BaseInput found on or added to this object.
    /// GetBaseEventData reuses one object and clears used on each call. HandlePointerExitAndEnter
    /// compares the new target's ancestor chain with hovered, sending exit off the chain and enter
    /// on it.
    /// </summary>
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();
        private BaseInput _defaultInput;
        private BaseEventData _baseEventData;

        public BaseInput inputOverride { get; set; }

        public BaseInput input
        {
            get
            {
                if (inputOverride != null) return inputOverride;
                if (_defaultInput == null) _defaultInput = GetComponent<BaseInput>();
                if (_defaultInput == null) _defaultInput = gameObject.AddComponent<BaseInput>();
                return _defaultInput;
            }
        }

        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        public abstract void Process();
        public virtual void UpdateModule() { }
        public virtual bool IsModuleSupported() { return true; }
        public virtual bool IsPointerOverGameObject(int pointerId) { return false; }

        protected virtual BaseEventData GetBaseEventData()
        {
            if (_baseEventData == null) _baseEventData = new BaseEventData(eventSystem);
            _baseEventData.Reset();
            return _baseEventData;
        }

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (var c in candidates)
            {
                if (c.gameObject != null) return c;
            }
            return new RaycastResult();
        }

        // Sends exit to the objects the pointer left and enter to the ones it now lies over.
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            if (currentPointerData.pointerEnter == newEnterTarget) return;
            var newPath = new HashSet<GameObject>();
            for (var t = newEnterTarget != null ? newEnterTarget.transform : null; t != null; t = t.parent) newPath.Add(t.gameObject);
            foreach (var go in currentPointerData.hovered.ToArray())
            {
                if (go != null && newPath.Contains(go)) continue;
                ExecuteEvents.Execute(go, currentPointerData, ExecuteEvents.pointerExitHandler);
                currentPointerData.hovered.Remove(go);
            }
            currentPointerData.pointerEnter = newEnterTarget;
            foreach (var go in newPath)
            {
                if (currentPointerData.hovered.Contains(go)) continue;
                ExecuteEvents.Execute(go, currentPointerData, ExecuteEvents.pointerEnterHandler);
                currentPointerData.hovered.Add(go);
            }
        }
    }
}
