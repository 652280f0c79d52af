// Stands in for SALSA's Expression, LipsyncExpression and EyesExpression: a plain stand-in written
// from this program's callers. An expression is a list of components, each paired with the
// controller data at the same index.
using System.Collections.Generic;

namespace CrazyMinnow.SALSA
{
    public class Expression
    {
        public string name;
        public List<ExpressionComponent> components = new List<ExpressionComponent>();
        public List<InspectorControllerHelperData> controllerVars = new List<InspectorControllerHelperData>();

        public Expression(string name)
        {
            this.name = name;
        }

        /// <summary>Adds one component with its controller data.</summary>
        public Expression With(ExpressionComponent.ControlType controlType, InspectorControllerHelperData data = null)
        {
            components.Add(new ExpressionComponent { name = "component " + components.Count, controlType = controlType });
            controllerVars.Add(data ?? new InspectorControllerHelperData());
            return this;
        }

        public Expression Clone()
        {
            var copy = new Expression(name);
            components.ForEach(c => copy.components.Add(c.Clone()));
            controllerVars.ForEach(c => copy.controllerVars.Add(c.Clone()));
            return copy;
        }
    }

    public class LipsyncExpression
    {
        public string name;
        public Expression expData;
        public float trigger;
        public bool disabled;

        public LipsyncExpression(string name, InspectorControllerHelperData controllerData, float trigger = 0f, bool disable = false)
        {
            this.name = name;
            this.trigger = trigger;
            disabled = disable;
            expData = new Expression(name).With(ExpressionComponent.ControlType.Shape, controllerData);
        }
    }

    public class EyesExpression
    {
        public string name;
        public Expression expData;

        public EyesExpression(string name, Expression expData)
        {
            this.name = name;
            this.expData = expData;
        }
    }
}
