// Part of the Unity stand-in (written from this program's callers). No scene or prefab exists, so a
// serialized reference left null gets what Unity would have loaded at least in shape: a blank GameObject,
// in a blank row of its own under the owner, carrying a component of the declared type (in a placeholder
// prefab, the one of that type the prefab already holds; a camera tagged MainCamera; a list's content
// root inside a blank scroll view), a blank asset, ""
// for strings, arrays of scene objects with the elements the program reads at fixed positions, other
// collections empty, and new [Serializable] values. A scene object's list or array of [Serializable]
// entries keyed by an enum field (the selector's filters: a type and its dropdown, looked up by type)
// holds one entry per value of the key, as a designer sets one up for each kind the program looks up;
// each entry's scene objects are placeholders of their own under the owner. So does a list or array of
// the program's components whose type has one serialized enum field (the diagnostic case's stage
// buttons, looked up by their stage): one component per value, each a placeholder of its own under the
// owner, with that value set. Interface types stay null, and abstract ones that ConcreteFor finds no
// class for; fields that Zenject injects are left to it.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Placeholders
    {
        // Each field of each owner gets its own placeholder, as each serialized field of a scene object points
        // at an object of its own. A field whose type is that of an owner being filled points back at that
        // owner (the nearest), as a scene's child points back at its controller; this ends reference cycles.
        // MaxDepth is a last guard.
        private const int MaxDepth = 16;
        [ThreadStatic] private static System.Collections.Generic.List<Component> _filling;

        // A component that is injected as it is added (one a placeholder adds on demand) has its
        // placeholders injected too, as a scene object's children are injected with it.
        internal static void Fill(Component owner, bool inject = false)
        {
            var filling = _filling ??= new System.Collections.Generic.List<Component>();
            if (filling.Count > MaxDepth) return;
            filling.Add(owner);
            try
            {
                foreach (var f in SerializedFields.Of(owner.GetType()))
                {
                    if (f.DeclaringType.Assembly == typeof(Object).Assembly && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (f.GetValue(owner) != null) continue;
                    if (Attribute.IsDefined(f, typeof(Zenject.InjectAttribute))) continue;
                    // The inspector can't set a hidden reference, so a scene holds none there: the program sets it.
                    if (Attribute.IsDefined(f, typeof(HideInInspector)) && typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    var value = Make(f.FieldType, f, owner, 0, inject);
                    if (value != null) f.SetValue(owner, value);
                }
            }
            finally
            {
                filling.RemoveAt(filling.Count - 1);
            }
        }

        // Strings, collections and [Serializable] values (used for ScriptableObjects and nested values too).
        internal static void FillData(object target, int level)
        {
            if (level > 4) return;
            foreach (var f in SerializedFields.Of(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                var t = f.FieldType;
                if (typeof(Object).IsAssignableFrom(t)) continue;
                var value = Make(t, f, null, level + 1, false);
                if (value != null) f.SetValue(target, value);
            }
        }

        private static object Make(Type t, FieldInfo field, Component owner, int level, bool inject)
        {
            var fieldName = field.Name;
            if (t == typeof(string)) return "";
            var entry = t.IsArray ? t.GetElementType() : SerializedFields.IsList(t) ? t.GetGenericArguments()[0] : null;
            if (owner != null && entry != null && KeyOf(entry) is { } key) return KeyedEntries(t, entry, key, owner, level, inject);
            if (t.IsArray)
            {
                // An array of scene objects gets the elements the program reads at fixed positions (FixedPositions).
                var element = t.GetElementType();
                var sceneObjects = owner != null && (element == typeof(GameObject) || typeof(Component).IsAssignableFrom(element));
                var array = Array.CreateInstance(element, sceneObjects ? FixedPositions.Count(field) : 0);
                for (var i = 0; i < array.Length; i++) array.SetValue(MakeObject(element, fieldName, owner, inject), i);
                return array;
            }
            if (SerializedFields.IsList(t)) return Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t)) return owner == null ? null : Met(field, owner) ?? MakeObject(t, fieldName, owner, inject);
            if (SerializedFields.IsSerializableClass(t) && level < 4)
            {
                try
                {
                    var value = Activator.CreateInstance(t, true);
                    FillData(value, level + 1);
                    return value;
                }
                catch (TargetInvocationException)
                {
                    return null;
                }
            }
            return null;
        }

        // The first serialized enum field of a [Serializable] entry, or the one of a program's component:
        // the key that the program looks entries up by.
        private static FieldInfo KeyOf(Type entry)
        {
            if (typeof(Component).IsAssignableFrom(entry) && entry.Assembly != typeof(Object).Assembly)
            {
                var keys = SerializedFields.Of(entry).Where(f => f.FieldType.IsEnum).ToArray();
                return keys.Length == 1 ? keys[0] : null;
            }
            return SerializedFields.IsSerializableClass(entry) ? SerializedFields.Of(entry).FirstOrDefault(f => f.FieldType.IsEnum) : null;
        }

        // One entry per distinct value of the key (aliases share a value); each entry's other fields get
        // their own placeholders, its scene objects under the owner.
        private static IList KeyedEntries(Type t, Type entry, FieldInfo key, Component owner, int level, bool inject)
        {
            var values = Enum.GetValues(key.FieldType).Cast<object>().Distinct().ToArray();
            var list = t.IsArray ? (IList)Array.CreateInstance(entry, values.Length) : (IList)Activator.CreateInstance(t);
            for (var i = 0; i < values.Length; i++)
            {
                var component = typeof(Component).IsAssignableFrom(entry);
                var value = component ? MakeObject(entry, key.FieldType.Name, owner, inject) : Activator.CreateInstance(entry, true);
                key.SetValue(value, values[i]);
                foreach (var f in component ? Array.Empty<FieldInfo>() : SerializedFields.Of(entry))
                {
                    if (f != key && f.GetValue(value) == null) f.SetValue(value, Make(f.FieldType, f, owner, level + 1, inject));
                }
                if (t.IsArray) list[i] = value;
                else list.Add(value);
            }
            return list;
        }

        internal static GameObject BlankChild(string name, Transform parent)
        {
            var go = new GameObject(name, false) { IsPlaceholder = true };
            if (parent != null) go.transform.SetParentRaw(parent);
            go.SetActive(true);
            return go;
        }

        // A prefab is an asset, not a scene object: a field named as one gets its placeholder under a hidden
        // child of its owner, so the template itself never runs (Awake, OnDestroy) while its instances do.
        private const string PrefabAssetsName = "Prefab assets";

        private static Transform PrefabAssets(Transform owner)
        {
            var holder = owner.Children.FirstOrDefault(c => c.name == PrefabAssetsName);
            if (holder != null) return holder;
            holder = new GameObject(PrefabAssetsName, false).transform;
            holder.SetParentRaw(owner);
            return holder;
        }

        // Abstract engine types that the program declares fields of, and the concrete type a scene would hold.
        private static readonly System.Collections.Generic.Dictionary<Type, Type> Concrete = new()
        {
            { typeof(TMPro.TMP_Text), typeof(TMPro.TextMeshProUGUI) },
            { typeof(UI.Graphic), typeof(UI.Image) },
            { typeof(UI.MaskableGraphic), typeof(UI.Image) },
            { typeof(UI.Selectable), typeof(UI.Button) },
        };

        private static readonly System.Collections.Generic.Dictionary<Type, Type> SoleConcrete = new();

        // The type a scene would hold for t: the mapped engine type, or the one concrete class that derives
        // from an abstract class of the program (for an interface, the one component class implementing it);
        // otherwise t itself. Of several concrete classes, the one that needs no other scene object (no
        // serialized reference of its own; what its [RequireComponent] asks is added to its object) is the
        // one a blank object holds whole and working, so a field gets it: a monitor's DataConsumer fields
        // get UINumberDataConsumer, not the line renderer that needs a renderer and a rect of the scene.
        // With none or several such classes (the diagnostic Carriable instruments), the field stays null.
        internal static Type ConcreteFor(Type t)
        {
            if (Concrete.TryGetValue(t, out var concrete)) return concrete;
            if (!t.IsAbstract) return t;
            lock (SoleConcrete)
            {
                if (SoleConcrete.TryGetValue(t, out concrete)) return concrete;
                var found = t.Assembly.GetTypes().Where(x => !x.IsAbstract && !x.ContainsGenericParameters && t.IsAssignableFrom(x) &&
                    (!t.IsInterface || typeof(Component).IsAssignableFrom(x))).ToList();
                if (found.Count > 1) found = found.Where(NeedsNoOtherObject).ToList();
                return SoleConcrete[t] = found.Count == 1 ? found[0] : t;
            }
        }

        private static bool NeedsNoOtherObject(Type t)
        {
            return !SerializedFields.Of(t).Any(f => typeof(Object).IsAssignableFrom(f.FieldType) && !Attribute.IsDefined(f, typeof(HideInInspector)));
        }

        private static bool IsPrefab(string fieldName) { return fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0; }

        // A scene object's placeholder stands in a blank row of its own inside its owner, as a control of a
        // panel sits in its own row: the program can hide the row (x.transform.parent) and leave the owner on.
        private static Transform Parent(string fieldName, Component owner)
        {
            if (IsPrefab(fieldName)) return PrefabAssets(owner.transform);
            var row = new GameObject(fieldName + " row", false);
            row.transform.SetParentRaw(owner.transform);
            row.SetActive(true);
            return row.transform;
        }

        // References inside one prefab meet: a field of one of the program's component types (the only
        // field of that type in its owner, not a prefab) points at the component of that type that the
        // owner's placeholder object, or a placeholder above it, already holds, or that a field of another
        // component there points at (when just one does), as one prefab's panels point at each other.
        private static Component Met(FieldInfo field, Component owner)
        {
            var t = field.FieldType;
            if (!typeof(Component).IsAssignableFrom(t) || IsPrefab(field.Name) ||
                SerializedFields.Of(owner.GetType()).Count(f => f.FieldType == t) > 1) return null;
            for (var p = owner.transform; p != null; p = p.parent)
            {
                if (p.gameObject.IsPlaceholder && Held(p.gameObject, t, owner) is { } held) return held;
            }
            return null;
        }

        // What a placeholder object holds of a program's type: its own component, or the one component that
        // the (non-prefab) fields of its other components point at. GetComponent on a placeholder asks it too.
        internal static Component Held(GameObject go, Type t, Component except)
        {
            if (t.Assembly == typeof(Object).Assembly) return null;
            var own = go.Components.FirstOrDefault(c => !c.IsDead && t.IsInstanceOfType(c));
            if (own != null) return own;
            var pointed = go.Components.Where(c => c != except && !c.IsDead)
                .SelectMany(c => SerializedFields.Of(c.GetType()).Where(f => !IsPrefab(f.Name)).Select(f => f.GetValue(c)))
                .OfType<Component>().Where(c => Object.Alive(c) && t.IsInstanceOfType(c)).Distinct().ToList();
            return pointed.Count == 1 ? pointed[0] : null;
        }

        // A list's content root is the content of a blank scroll view (its row holds the ScrollRect, with a
        // viewport inside it), as a scrolled list sits in Unity.
        private static GameObject ScrollContent(string fieldName, Component owner)
        {
            var scroll = Parent(fieldName, owner).gameObject.AddComponent<UI.ScrollRect>();
            scroll.viewport = BlankChild("Viewport", scroll.transform).GetComponent<RectTransform>();
            var content = BlankChild(fieldName, scroll.viewport);
            scroll.content = content.GetComponent<RectTransform>();
            return content;
        }

        private static object MakeObject(Type t, string fieldName, Component owner, bool inject)
        {
            t = ConcreteFor(t);
            if (t.IsAbstract || t.IsInterface || t == typeof(Object)) return null;
            if (t == typeof(GameObject)) return fieldName.EndsWith("ContentRoot") ? ScrollContent(fieldName, owner) : BlankChild(fieldName, Parent(fieldName, owner));
            if (typeof(Component).IsAssignableFrom(t))
            {
                var filling = _filling;
                var ancestor = filling == null ? null : filling.LastOrDefault(c => c.GetType() == t && owner.transform.IsChildOf(c.transform));
                if (ancestor != null) return ancestor;
                var go = new GameObject(fieldName, false) { IsPlaceholder = true };
                go.transform.SetParentRaw(Parent(fieldName, owner));
                if (typeof(Transform).IsAssignableFrom(t)) { go.SetActive(true); return go.transform; }
                var c = go.AddComponentCore(t, true, inject);
                // A scene's camera is a main camera (the player's, when its object is on), unless the program captures pictures with it.
                if (c is Camera && !IsPrefab(fieldName) && fieldName.IndexOf("capture", StringComparison.OrdinalIgnoreCase) < 0) go.tag = "MainCamera";
                // A dropdown made in the editor comes with its default options, which a scene keeps until the program sets its own.
                if (c is TMPro.TMP_Dropdown dropdown && dropdown.options.Count == 0)
                    dropdown.options = new System.Collections.Generic.List<TMPro.TMP_Dropdown.OptionData>
                        { new("Option A"), new("Option B"), new("Option C") };
                go.SetActive(true);
                return c;
            }
            return NewAsset(t);
        }

        // A blank asset: ScriptableObjects through CreateInstance, others through a parameterless constructor.
        internal static Object NewAsset(Type t)
        {
            if (t.IsAbstract || t.IsInterface) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(t)) return ScriptableObject.CreateInstance(t);
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            try
            {
                return (Object)Activator.CreateInstance(t, true);
            }
            catch (TargetInvocationException)
            {
                return null;
            }
        }
    }
}
