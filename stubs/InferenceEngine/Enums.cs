// Stands in for the inference engine's enums: a plain stand-in written from this program's callers.
namespace Unity.InferenceEngine
{
    public enum BackendType
    {
        GPUCompute,
        GPUPixel,
        CPU
    }

    public enum DataType
    {
        Float,
        Int
    }
}
