// Stand-in for UnityEngine.EventSystems.BaseInput: a plain stand-in written from this program's callers.
// The input modules read the pointer through it; it passes through to UnityEngine.Input.
namespace UnityEngine.EventSystems
{
    public class BaseInput : UIBehaviour
    {
        public virtual Vector2 mousePosition { get { return Input.mousePosition; } }
        public virtual Vector2 mouseScrollDelta { get { return Input.mouseScrollDelta; } }
        public virtual bool mousePresent { get { return Input.mousePresent; } }
        public virtual int touchCount { get { return Input.touchCount; } }
        public virtual bool GetMouseButtonDown(int button) { return Input.GetMouseButtonDown(button); }
        public virtual bool GetMouseButtonUp(int button) { return Input.GetMouseButtonUp(button); }
        public virtual Touch GetTouch(int index) { return Input.GetTouch(index); }
        public virtual float GetAxisRaw(string axisName) { return Input.GetAxisRaw(axisName); }
        public virtual bool GetButtonDown(string buttonName) { return Input.GetButtonDown(buttonName); }
    }
}
