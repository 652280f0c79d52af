/*
 * Declares the abstract base for a recycling scroll list's engine, holding the viewport, content
 * and prototype-cell transforms and the pool-sizing settings.
 */
namespace PolyAndCode.UI {
    public abstract class RecyclingSystem {
        public IRecyclableScrollRectDataSource DataSource;
        protected UnityEngine.RectTransform Viewport;
        protected UnityEngine.RectTransform Content;
        protected UnityEngine.RectTransform PrototypeCell;
        protected bool IsGrid;
        protected float MinPoolCoverage = 1.5f;
        protected int MinPoolSize = 10;
        protected float RecyclingThreshold = 0.2f;
        /// <summary>
        /// Subclasses set up asynchronously and may invoke onInitialized when done.
        /// </summary>
        public abstract Cysharp.Threading.Tasks.UniTaskVoid Init(System.Action onInitialized = null);
        /// <summary>
        /// Subclasses handle each scroll change and return a Vector2.
        /// </summary>
        public abstract UnityEngine.Vector2 OnValueChangedListener(UnityEngine.Vector2 direction);
    }
}
