// Part of the Unity stand-in (written from this program's callers): Object.Instantiate. A GameObject is
// copied with its children and components (new components of the same types, serialized fields copied;
// references into the copied hierarchy point at the copies). A null original gives a blank object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation, Type requested = null)
        {
            if (ReferenceEquals(original, null) || original.IsDead)
            {
                if (!ReferenceEquals(original, null)) throw new ArgumentException("The Object you want to instantiate is null.");
                // Only a true null reference comes here and gets a blank object; Unity throws this
                // same ArgumentException for a null original too.
                return Blank(requested, parent, position, rotation);
            }
            if (original is GameObject go) return CloneGameObject(go, parent, worldSpace, position, rotation, null);
            if (original is Component c)
            {
                Component result = null;
                CloneGameObject(c.gameObject, parent, worldSpace, position, rotation, map => result = (Component)map[c]);
                return result;
            }
            return CloneAsset(original);
        }

        private static Object Blank(Type requested, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (requested != null && !typeof(GameObject).IsAssignableFrom(requested) && !typeof(Component).IsAssignableFrom(requested))
            {
                return requested == typeof(Object) ? new GameObject("New Game Object") : Placeholders.NewAsset(requested);
            }
            var go = new GameObject(requested != null && requested != typeof(GameObject) ? requested.Name : "New Game Object", false) { IsPlaceholder = true };
            Place(go.transform, parent, false, position, rotation);
            Component comp = null;
            if (requested != null && typeof(Component).IsAssignableFrom(requested))
            {
                comp = typeof(Transform).IsAssignableFrom(requested) ? go.transform : go.AddComponentCore(requested, true);
            }
            go.SetActive(true);
            if (requested == null || requested == typeof(GameObject)) return go;
            return comp;
        }

        private static void Place(Transform t, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (parent != null) t.SetParent(parent, worldSpace);
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
        }

        private static GameObject CloneGameObject(GameObject original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation, Action<Dictionary<Object, Object>> onMap)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = Shell(original, null, map);
            root.name = original.name + "(Clone)";
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component from) CopyComponent(from, (Component)pair.Value, map);
            }
            var t = root.transform;
            var o = original.transform;
            t.localPosition = o.localPosition;
            t.localRotation = o.localRotation;
            t.localScale = o.localScale;
            if (parent != null)
            {
                t.SetParentRaw(parent);
                if (worldSpace && !position.HasValue)
                {
                    t.position = o.position;
                    t.rotation = o.rotation;
                }
            }
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            onMap?.Invoke(map);
            root.SetActive(original.activeSelf);
            return root;
        }

        // Builds the copy's objects and components inactive, so no life-cycle method runs before fields are copied.
        private static GameObject Shell(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, parent == null ? false : original.activeSelf);
            copy.tag = original.tag;
            copy.IsPlaceholder = original.IsPlaceholder;
            copy.layer = original.layer;
            if (parent != null) copy.transform.SetParentRaw(parent);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var c in original.Components)
            {
                if (c is Transform || c.IsDead) continue;
                var cc = copy.AddComponentCore(c.GetType(), false);
                if (cc != null) map[c] = cc;
            }
            foreach (var child in original.transform.Children.ToList()) Shell(child.gameObject, copy.transform, map);
            return copy;
        }

        private static void CopyComponent(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Transform ft)
            {
                var tt = (Transform)to;
                tt.localPosition = ft.localPosition;
                tt.localRotation = ft.localRotation;
                tt.localScale = ft.localScale;
                if (ft is RectTransform fr && tt is RectTransform tr)
                {
                    tr.anchorMin = fr.anchorMin;
                    tr.anchorMax = fr.anchorMax;
                    tr.pivot = fr.pivot;
                    tr.sizeDelta = fr.sizeDelta;
                }
                return;
            }
            if (from is Behaviour fb) ((Behaviour)to).SetEnabledRaw(fb.enabled);
            CopyFields(from, to, map, 0);
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map, int level)
        {
            foreach (var f in SerializedFields.Of(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map, level));
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int level)
        {
            // A null array, list or serializable-class field stays null in the copy here; Unity's
            // serializer gives the clone an empty array or list, or a new instance of the class.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = value.GetType();
            if (t.IsValueType || value is string) return value;
            if (value is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, level), i);
                return copy;
            }
            if (SerializedFields.IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) list.Add(CopyValue(item, map, level));
                return list;
            }
            // Past six nested levels, or when the constructor throws, the copy shares the
            // original's instance here; Unity's serializer gives each clone its own instance of a
            // plain serializable class.
            if (level < 6 && SerializedFields.IsSerializableClass(t))
            {
                try
                {
                    var copy = Activator.CreateInstance(t, true);
                    CopyFields(value, copy, map, level + 1);
                    return copy;
                }
                catch (TargetInvocationException)
                {
                    return value;
                }
            }
            return value;
        }

        // Assets and ScriptableObjects: a field-by-field copy under a new identity.
        private static Object CloneAsset(Object original)
        {
            var copy = original.CloneIdentity();
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }
}
