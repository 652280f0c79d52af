// Stand-in for UnityEngine.UI.CanvasUpdateRegistry, ICanvasElement and CanvasUpdate: a plain stand-in
// written from this program's callers. Elements marked dirty are rebuilt once a frame (after LateUpdate)
// or when Canvas.ForceUpdateCanvases is called; layout is not computed, graphics rebuild their meshes.
// Elements marked dirty while a rebuild runs wait for the next one.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    public class CanvasUpdateRegistry
    {
        private static readonly CanvasUpdateRegistry Instance = new CanvasUpdateRegistry();
        private readonly List<ICanvasElement> _layout = new List<ICanvasElement>();
        private readonly List<ICanvasElement> _graphic = new List<ICanvasElement>();
        private bool _performing;

        private CanvasUpdateRegistry()
        {
            PlayerLoopRunner.LateUpdate += PerformUpdate;
        }
        public static bool TryRegisterCanvasElementForLayoutRebuild(ICanvasElement element) { return Add(Instance._layout, element); }
        public static bool RegisterCanvasElementForGraphicRebuild(ICanvasElement element) { return Add(Instance._graphic, element); }
        public static void UnRegisterCanvasElementForRebuild(ICanvasElement element)
        {
            Instance._layout.Remove(element);
            Instance._graphic.Remove(element);
        }

        private static bool Add(List<ICanvasElement> list, ICanvasElement element)
        {
            if (element == null || list.Contains(element)) return false;
            list.Add(element);
            return true;
        }

        internal static void PerformUpdate()
        {
            var self = Instance;
            if (self._performing) return;
            self._performing = true;
            try
            {
                Run(self._layout, CanvasUpdate.Prelayout, CanvasUpdate.PostLayout, e => e.LayoutComplete());
                Run(self._graphic, CanvasUpdate.PreRender, CanvasUpdate.LatePreRender, e => e.GraphicUpdateComplete());
            }
            finally
            {
                self._performing = false;
            }
        }

        private static void Run(List<ICanvasElement> list, CanvasUpdate first, CanvasUpdate last, Action<ICanvasElement> complete)
        {
            var items = list.ToArray();
            list.Clear();
            foreach (var e in items)
            {
                if (e == null || e.IsDestroyed()) continue;
                try
                {
                    // Each element runs all its phases before the next element starts. Unity runs
                    // each phase over every element before the next phase, sorting layout elements
                    // parents first, and culls clippers between the layout and graphic passes.
                    for (var u = first; u <= last; u++) e.Rebuild(u);
                    complete(e);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
    }
}
