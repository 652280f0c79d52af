using System;
using UnityEngine.Events;

namespace Core.Assets
{
    /// <summary>What a scene object is: its id ("VA318"), its shown name and what a click on it does.</summary>
    [Serializable]
    public class AssetInfo
    {
        public string Id;
        public string Name;
        public UnityAction Action;

        /// <summary>The number in the id ("VA318" gives 318), or -1 when it has none.</summary>
        public int NumericId
        {
            get
            {
                if (string.IsNullOrEmpty(Id)) return -1;
                var start = 0;
                while (start < Id.Length && !char.IsDigit(Id[start])) start++;
                return int.TryParse(Id.Substring(start), out var number) ? number : -1;
            }
        }
    }
}
