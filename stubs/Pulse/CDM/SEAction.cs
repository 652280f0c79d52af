// Stands in for the physiology engine's action base classes (Pulse.CDM.SEAction, SEPatientAction,
// SEEquipmentAction); a plain stand-in written from this program's callers.
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Pulse.CDM
{
    public abstract class SEAction
    {
        public string Comment { get; set; }

        /// <summary>An action is valid once the settings it needs are given (see each action).</summary>
        public virtual bool IsValid() => true;

        /// <summary>"SEName: setting=value, ..." from the action's fields.</summary>
        public override string ToString()
        {
            var sb = new StringBuilder(GetType().Name);
            var sep = ": ";
            for (var t = GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(this);
                    if (v == null || v is SEScalar s && !s.IsValid()) continue;
                    var text = v is IDictionary d
                        ? "{" + string.Join(", ", d.Keys.Cast<object>().Select(k => k + "=" + d[k])) + "}"
                        : v.ToString();
                    sb.Append(sep).Append(f.Name.TrimStart('_')).Append('=').Append(text);
                    sep = ", ";
                }
            }
            return sb.ToString();
        }
    }

    public abstract class SEPatientAction : SEAction
    {
    }

    public abstract class SEEquipmentAction : SEAction
    {
    }
}
