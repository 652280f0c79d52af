// Stands in for the inference engine's Model and ModelLoader: a plain stand-in written from this
// program's callers. A model built with FunctionalGraph can run on the CPU here; a model loaded
// from a file can be loaded (the file must exist) but not run, as no engine reads its layers here.
using System;
using System.IO;

namespace Unity.InferenceEngine
{
    public class Model
    {
        internal Model(string sourcePath, Func<Tensor[], Tensor[]> run, int inputCount)
        {
            SourcePath = sourcePath;
            Run = run;
            InputCount = inputCount;
        }

        /// <summary>The file the model was loaded from, or null for a model built in code.</summary>
        public string SourcePath { get; }

        internal Func<Tensor[], Tensor[]> Run { get; }

        internal int InputCount { get; }
    }

    public static class ModelLoader
    {
        public static Model Load(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException($"Model file not found: {path}", path);
            }
            return new Model(Path.GetFullPath(path), null, 0);
        }
    }
}
