// Stands in for SALSA's LerpEasings: a plain stand-in written from this program's callers.
namespace CrazyMinnow.SALSA
{
    public static class LerpEasings
    {
        public enum EasingType
        {
            None,
            Linear,
            EaseIn,
            Sine,
            SineIn,
            InOutSine,
            Cosine,
            Cubic,
            Quartic,
            QuadraticOutIn
        }
    }
}
