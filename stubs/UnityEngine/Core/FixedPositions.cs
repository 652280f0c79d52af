// Part of the Unity stand-in (written from this program's callers). A scene's array of objects holds what
// its designer put there; no scene exists here, so Placeholders gives such an array as many blank
// elements as the program reads at fixed positions (launchButton[2] asks for three), and at least one.
// The positions are read off the program's code: a load of the field followed by a constant index.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class FixedPositions
    {
        private static readonly Dictionary<Module, Dictionary<int, int>> Highest = new Dictionary<Module, Dictionary<int, int>>();

        internal static int Count(FieldInfo field)
        {
            Dictionary<int, int> highest;
            lock (Highest)
            {
                if (!Highest.TryGetValue(field.Module, out highest)) Highest[field.Module] = highest = Scan(field.Module);
            }
            return highest.TryGetValue(field.MetadataToken, out var index) ? index + 1 : 1;
        }

        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // ldfld token, then ldc.i4.0..8 / ldc.i4.s n / ldc.i4 n, then ldelem.ref / ldelem / ldelema.
        private static Dictionary<int, int> Scan(Module module)
        {
            var highest = new Dictionary<int, int>();
            Type[] types;
            try
            {
                types = module.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = Array.FindAll(e.Types, t => t != null);
            }
            foreach (var type in types)
            {
                var methods = new List<MethodBase>(type.GetMethods(All));
                methods.AddRange(type.GetConstructors(All));
                foreach (var method in methods)
                {
                    byte[] il;
                    try
                    {
                        il = method.GetMethodBody()?.GetILAsByteArray();
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (il == null) continue;
                    for (var i = 0; i + 6 < il.Length; i++)
                    {
                        if (il[i] != 0x7B) continue;
                        var at = i + 5;
                        int index;
                        if (il[at] >= 0x16 && il[at] <= 0x1E) { index = il[at] - 0x16; at += 1; }
                        else if (il[at] == 0x1F && at + 1 < il.Length) { index = (sbyte)il[at + 1]; at += 2; }
                        else if (il[at] == 0x20 && at + 4 < il.Length) { index = BitConverter.ToInt32(il, at + 1); at += 5; }
                        else continue;
                        if (at >= il.Length || (il[at] != 0xA3 && il[at] != 0x8F && il[at] != 0x9A)) continue;
                        int token;
                        try
                        {
                            var field = module.ResolveField(BitConverter.ToInt32(il, i + 1),
                                type.IsGenericType ? type.GetGenericArguments() : null,
                                method.IsGenericMethod ? method.GetGenericArguments() : null);
                            token = field.MetadataToken;
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        if (index >= 0 && index < 64 && (!highest.TryGetValue(token, out var known) || known < index)) highest[token] = index;
                    }
                }
            }
            return highest;
        }
    }
}
