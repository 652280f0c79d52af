// Stands in for the physiology engine's Unity list wrappers (Pulse.Unity.DoubleList, StringList);
// a plain stand-in written from this program's callers.
using System;
using System.Collections.Generic;

namespace Pulse.Unity
{
    [Serializable]
    public class DoubleList
    {
        public List<double> list = new List<double>();
        public int Count => list.Count;
        public void Add(double value) => list.Add(value);
        public double Get(int index) => list[index];
        public void Clear() => list.Clear();
        public bool IsEmpty() => list.Count == 0;
    }

    [Serializable]
    public class StringList
    {
        public List<string> list = new List<string>();
        public int Count => list.Count;
        public void Add(string value) => list.Add(value);
        public string Get(int index) => list[index];
        public void Clear() => list.Clear();
        public bool IsEmpty() => list.Count == 0;
    }
}
