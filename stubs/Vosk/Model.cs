// Stands in for the Vosk speech model: a plain stand-in written from this program's callers. No
// recognition engine exists here. As with the native library, loading a folder that holds no model
// leaves a null handle, which the callers check through getCPtr.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Vosk
{
    public class Model : IDisposable
    {
        private static long _lastHandle;
        private HandleRef _handle;

        public Model(string modelPath)
        {
            Path = modelPath;
            if (LooksLikeModel(modelPath))
            {
                _handle = new HandleRef(this, new IntPtr(Interlocked.Increment(ref _lastHandle)));
            }
            else
            {
                Console.Error.WriteLine($"ERROR (VoskAPI:Model()) Folder '{modelPath}' does not contain model files.");
                _handle = new HandleRef(this, IntPtr.Zero);
            }
        }

        public string Path { get; }

        public static HandleRef getCPtr(Model model)
        {
            return model == null ? new HandleRef(null, IntPtr.Zero) : model._handle;
        }

        // A model folder holds the acoustic model (am/final.mdl) or a model config (conf/model.conf).
        private static bool LooksLikeModel(string path)
        {
            return !string.IsNullOrEmpty(path)
                && (File.Exists(System.IO.Path.Combine(path, "am", "final.mdl"))
                    || File.Exists(System.IO.Path.Combine(path, "conf", "model.conf")));
        }

        public void Dispose()
        {
            _handle = new HandleRef(this, IntPtr.Zero);
        }
    }
}
