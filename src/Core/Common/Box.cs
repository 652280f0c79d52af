namespace Core.Common
{
    /// <summary>
    /// A value kept by reference, so lambdas and async methods can share and change it.
    /// </summary>
    public class Box<T>
    {
        public T value;

        public Box(T value)
        {
            this.value = value;
        }

        public override string ToString() => $"Box({value})";
    }
}
