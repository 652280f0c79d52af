using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.MainMenu
{
    /// <summary>
    /// The main menu's modules or popups by id, in the order they were added, each with the
    /// priority it was last shown with (higher is more recent).
    /// </summary>
    public class MainMenuViewComponentRegistry<TId, TComponent>
    {
        private readonly List<TId> _order = new List<TId>();
        private readonly Dictionary<TId, TComponent> _components = new Dictionary<TId, TComponent>();
        private readonly Dictionary<TId, int> _priorities = new Dictionary<TId, int>();

        public int Count => _order.Count;
        public IReadOnlyList<TId> Ids => _order;

        public bool Contains(TId id) => _components.ContainsKey(id);

        public void Add(TId id, TComponent component) => Insert(id, component, _order.Count);

        /// <summary>Adds at the given position (clamped); an id already present is replaced in place.</summary>
        public void Insert(TId id, TComponent component, int index)
        {
            if (!_components.ContainsKey(id))
            {
                _order.Insert(Math.Max(0, Math.Min(index, _order.Count)), id);
                _priorities[id] = 0;
            }

            _components[id] = component;
        }

        public bool Remove(TId id)
        {
            _priorities.Remove(id);
            _order.Remove(id);
            return _components.Remove(id);
        }

        public bool TryGetComponent(TId id, out TComponent component) => _components.TryGetValue(id, out component);

        public void SetViewPriority(TId id, int priority)
        {
            if (_components.ContainsKey(id)) _priorities[id] = priority;
        }

        public void ForEach(Action<TComponent> action)
        {
            foreach (var id in _order.ToList())
            {
                action(_components[id]);
            }
        }
    }
}
