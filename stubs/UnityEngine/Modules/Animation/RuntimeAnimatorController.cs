// Stand-in for UnityEngine.RuntimeAnimatorController: a plain stand-in written from this program's callers,
// which only hand a controller to an Animator. No controller here holds clips.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }
}
