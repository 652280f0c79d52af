// Stand-in for UnityEngine.Assertions.Assert: a plain stand-in written from this program's callers. The
// program imports this namespace without calling into it, so the class has no members.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
