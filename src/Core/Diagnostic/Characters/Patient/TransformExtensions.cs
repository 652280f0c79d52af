using UnityEngine;

namespace Core.Diagnostic.Characters.Patient
{
    /// <summary>
    /// Finds a bone of a character rig by name at any depth below the given transform.
    /// </summary>
    public static class TransformExtensions
    {
        public static Transform FindChildRecursive(this Transform parent, string name)
        {
            if (parent == null)
                return null;

            for (var i = 0; i < parent.childCount; i++)
            {
                var child = parent.GetChild(i);
                if (child.name == name)
                    return child;

                var found = child.FindChildRecursive(name);
                if (found != null)
                    return found;
            }

            return null;
        }
    }
}
