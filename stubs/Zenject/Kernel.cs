// Part of the Zenject stand-in (a plain stand-in written from this program's callers): does the work of
// Zenject's kernel and its initializable/tickable/disposable managers for one context. It calls
// IInitializable.Initialize once, ITickable/ILateTickable/IFixedTickable every frame of the Unity stand-in's
// player loop, and IDisposable/ILateDisposable when the context goes away. Only the context's own
// bindings count (a scene context does not re-run the project context's objects).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    internal sealed class Kernel
    {
        private readonly DiContainer _container;
        private List<ITickable> _tickables = new List<ITickable>();
        private List<ILateTickable> _lateTickables = new List<ILateTickable>();
        private List<IFixedTickable> _fixedTickables = new List<IFixedTickable>();
        private List<IDisposable> _disposables = new List<IDisposable>();
        private List<ILateDisposable> _lateDisposables = new List<ILateDisposable>();
        private bool _running;

        public Kernel(DiContainer container)
        {
            _container = container;
        }

        public void Start()
        {
            // The lists are built now, so lazy bindings listed under these contracts are created here.
            _disposables = Ordered(_container.ResolveAllLocal<IDisposable>());
            _lateDisposables = Ordered(_container.ResolveAllLocal<ILateDisposable>());
            _tickables = Ordered(_container.ResolveAllLocal<ITickable>());
            _lateTickables = Ordered(_container.ResolveAllLocal<ILateTickable>());
            _fixedTickables = Ordered(_container.ResolveAllLocal<IFixedTickable>());
            var initializables = Ordered(_container.ResolveAllLocal<IInitializable>());

            _running = true;
            PlayerLoopRunner.Update += OnUpdate;
            PlayerLoopRunner.LateUpdate += OnLateUpdate;
            PlayerLoopRunner.FixedUpdate += OnFixedUpdate;

            foreach (var initializable in initializables) initializable.Initialize();
        }

        public void Dispose()
        {
            if (!_running) return;
            _running = false;
            PlayerLoopRunner.Update -= OnUpdate;
            PlayerLoopRunner.LateUpdate -= OnLateUpdate;
            PlayerLoopRunner.FixedUpdate -= OnFixedUpdate;

            // Reverse order: what was bound later (and may use what came before) goes first.
            foreach (var disposable in Enumerable.Reverse(_disposables)) Guard(disposable.Dispose);
            foreach (var disposable in Enumerable.Reverse(_lateDisposables)) Guard(disposable.LateDispose);
        }

        private List<T> Ordered<T>(List<T> items)
        {
            return items.Where(i => i != null)
                        .Distinct(ReferenceComparer<T>.Instance)
                        .Select((item, index) => (item, index))
                        .OrderBy(p => _container.ExecutionOrderOf(p.item))
                        .ThenBy(p => p.index)
                        .Select(p => p.item)
                        .ToList();
        }

        private void OnUpdate()
        {
            foreach (var tickable in _tickables.ToArray()) Guard(tickable.Tick);
        }

        private void OnLateUpdate()
        {
            foreach (var tickable in _lateTickables.ToArray()) Guard(tickable.LateTick);
        }

        private void OnFixedUpdate()
        {
            foreach (var tickable in _fixedTickables.ToArray()) Guard(tickable.FixedTick);
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private sealed class ReferenceComparer<T> : IEqualityComparer<T>
        {
            public static readonly ReferenceComparer<T> Instance = new ReferenceComparer<T>();

            public bool Equals(T x, T y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(T obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
