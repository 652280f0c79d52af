// Stand-in for UnityEngine.TextAsset: a plain stand-in written from this program's callers.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { _bytes = bytes ?? new byte[0]; }

        public string text { get { return Encoding.UTF8.GetString(_bytes); } }
        public override string ToString() { return text; }
    }
}
