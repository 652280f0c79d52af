// Stand-in for UnityEngine.EventSystems.EventSystem: a plain stand-in written from this program's callers.
// Keeps the selection, asks the raycasters what lies under a pointer and lets its input module process
// input every frame. With no scene here, `current` creates an event system the first time it is asked
// and none is alive.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    [DisallowMultipleComponent]
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> Systems = new List<EventSystem>();
        private static bool _creating;

        private GameObject m_FirstSelected;
        [SerializeField] private bool m_sendNavigationEvents = true;

        private GameObject _selected;
        private bool _hasFocus = true;
        private readonly List<BaseInputModule> _modules = new List<BaseInputModule>();

        public static EventSystem current
        {
            get
            {
                Systems.RemoveAll(s => s == null);
                // When no event system is alive, Unity's current returns null instead of creating
                // one.
                if (Systems.Count == 0 && !_creating)
                {
                    _creating = true;
                    try
                    {
                        var go = new GameObject("EventSystem");
                        var es = go.AddComponent<EventSystem>();
                        go.AddComponent<StandaloneInputModule>();
                        if (!Systems.Contains(es)) Systems.Add(es);
                    }
                    finally
                    {
                        _creating = false;
                    }
                }
                return Systems.Count > 0 ? Systems[0] : null;
            }
            set
            {
                Systems.Remove(value);
                if (value != null) Systems.Insert(0, value);
            }
        }

        // The live current event system, without creating one.
        internal static EventSystem Existing
        {
            get
            {
                Systems.RemoveAll(s => s == null);
                return Systems.Count > 0 ? Systems[0] : null;
            }
        }

        public bool sendNavigationEvents { get { return m_sendNavigationEvents; } set { m_sendNavigationEvents = value; } }
        public GameObject currentSelectedGameObject { get { return _selected; } }
        public bool alreadySelecting { get; private set; }
        public bool isFocused { get { return _hasFocus; } }

        public BaseInputModule currentInputModule
        {
            get
            {
                UpdateModules();
                foreach (var m in _modules)
                {
                    if (m != null && m.IsActive() && m.IsModuleSupported()) return m;
                }
                return null;
            }
        }

        public void UpdateModules()
        {
            _modules.Clear();
            _modules.AddRange(GetComponents<BaseInputModule>());
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == _selected) return;
            alreadySelecting = true;
            try
            {
                ExecuteEvents.Execute(_selected, pointer, ExecuteEvents.deselectHandler);
                _selected = selected;
                ExecuteEvents.Execute(_selected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                alreadySelecting = false;
            }
        }

        // Front-most first: higher sort order, then greater depth, then nearer.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var r in BaseRaycaster.All.ToArray())
            {
                if (r != null && r.IsActive()) r.Raycast(eventData, raycastResults);
            }
            // Unity's comparer also weighs camera depth, raycaster priorities and sorting layer,
            // and breaks remaining ties by hit index. List.Sort is not stable, so hits equal in
            // all three keys here may come out in any order.
            raycastResults.Sort((a, b) =>
            {
                if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
                if (a.depth != b.depth) return b.depth.CompareTo(a.depth);
                return a.distance.CompareTo(b.distance);
            });
        }

        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }

        public bool IsPointerOverGameObject(int pointerId)
        {
            var module = currentInputModule;
            return module != null && module.IsPointerOverGameObject(pointerId);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!Systems.Contains(this)) Systems.Add(this);
        }

        protected override void OnDisable()
        {
            Systems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (m_FirstSelected != null && _selected == null) SetSelectedGameObject(m_FirstSelected);
        }

        protected virtual void Update()
        {
            // Only the first active, supported module runs here, getting UpdateModule and then
            // Process each frame. Unity also ticks every module, picks one through
            // ShouldActivateModule, and calls DeactivateModule and ActivateModule when the module
            // changes.
            if (current != this) return;
            var module = currentInputModule;
            if (module == null) return;
            module.UpdateModule();
            module.Process();
        }

        protected virtual void OnApplicationFocus(bool hasFocus) { _hasFocus = hasFocus; }

        public override string ToString()
        {
            return "Selected: " + _selected;
        }
    }
}
