// Stand-in for UnityEngine.EventSystems event data (AbstractEventData, BaseEventData, AxisEventData,
// MoveDirection): a plain stand-in written from this program's callers.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// selectedObject reads and sets the EventSystem's selection, giving null and ignoring sets
    /// when built without one.
    /// </summary>
    public enum MoveDirection { Left, Up, Right, Down, None }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual bool used { get { return m_Used; } }
        public virtual void Reset() { m_Used = false; }
        public virtual void Use() { m_Used = true; }
    }

    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem _eventSystem;

        public BaseEventData(EventSystem eventSystem) { _eventSystem = eventSystem; }

        public GameObject selectedObject
        {
            get { return _eventSystem != null ? _eventSystem.currentSelectedGameObject : null; }
            set { if (_eventSystem != null) _eventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
    }
}
