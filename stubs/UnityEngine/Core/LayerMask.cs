// Stand-in for UnityEngine.LayerMask: a plain stand-in written from this program's callers.
// Layer names: Unity's built-in ones, then each new name gets the next free index (8..31) on first use.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static readonly List<string> Names = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", ""
        };

        private int _mask;

        public static implicit operator int(LayerMask mask) { return mask._mask; }
        public static implicit operator LayerMask(int mask) { return new LayerMask { _mask = mask }; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (Names)
            {
                int i = Names.IndexOf(layerName);
                if (i >= 0) return i;
                if (Names.Count >= 32) return -1;
                Names.Add(layerName);
                return Names.Count - 1;
            }
        }
    }
}
