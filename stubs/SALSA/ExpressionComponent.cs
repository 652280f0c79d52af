// Stands in for SALSA's ExpressionComponent: a plain stand-in written from this program's callers.
// It keeps the timing and control settings the program gives each part of an expression.
namespace CrazyMinnow.SALSA
{
    public class ExpressionComponent
    {
        // The two kinds of control the program uses: a blend shape or a bone transform.
        public enum ControlType
        {
            Shape,
            Bone
        }

        public string name = "component 0";
        public bool enabled = true;
        public ControlType controlType = ControlType.Shape;
        public LerpEasings.EasingType easing = LerpEasings.EasingType.Cubic;
        public float durationOn = 0.08f;
        public float durationHold;
        public float durationOff = 0.1f;
        public bool isAnimatorControlled;

        public ExpressionComponent Clone()
        {
            return (ExpressionComponent)MemberwiseClone();
        }
    }
}
