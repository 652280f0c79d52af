/*
 * Turns a Pulse data series into a scrolling trace. Each sample adds a point at the right edge of
 * the rect and shifts every earlier point left by the time since the last sample, scaled so that
 * xRange seconds span the rect's width. Points that scroll past the left edge are dropped and
 * replaced by one anchor at the edge, and the UILineListRenderer is then marked for a mesh
 * rebuild.
 */
using System;
using System.Collections.Generic;
using Pulse.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Random = UnityEngine.Random;

namespace Core.Pulse.Wrap
{
    public class UILineRendererDataConsumer : DataConsumer
    {
        [SerializeField] private float xRange = 10f;
        [SerializeField] private float yMin = -1f;
        [SerializeField] private float yMax = 1f;
        [SerializeField] private UILineListRenderer uiLineRenderer;
        [SerializeField] private RectTransform rectTransform;
        private double _previousTime = 0;
        /// <summary>
        /// Gives the renderer a new, empty point list to fill.
        /// </summary>
        private void Awake() {
            uiLineRenderer.enabled = true;
            uiLineRenderer.points = new LinkedList<Vector2>();
        }

        protected override void UpdateFromPulse(DoubleList times, DoubleList values) {
            
            for (var i = 0; i < times.Count; i++)
            {
                AddPoint(times.Get(i), values.Get(i));
            }
            
        }

        private void AddPoint(double t, double val)
        {
            if (val < -999) val = 0.0;
            // The gap since the previous sample sets the scroll distance. For example, xRange 10
            // and width 200 turn dt 0.5 into a 10 px shift.
            var dt = t - _previousTime;
            _previousTime = t;
            var dx = DeltaTimeToDeltaX(dt);

            //
            // Update current position
            //
            var it = uiLineRenderer.points.First;
            while (it != null)
            {
                it.Value += Vector2.left * (float)dx;
                it = it.Next;
            }

            // With the pivot subtracted, x runs from -pivot.x*width at the left edge to
            // (1-pivot.x)*width at the right edge, where new points are placed.
            var nx = (1f - rectTransform.pivot.x) * rectTransform.rect.width;
            var ny = ValueToY(Mathf.Clamp((float)val, yMin, yMax));
            
            uiLineRenderer.points.AddLast(new Vector2(nx, ny));
            
            //
            // Remove "off-screen" points and adjust the "left-most" points to the boundary
            //
            var minVal = -rectTransform.pivot.x * rectTransform.rect.width;
            it = uiLineRenderer.points.First;
            var firstPoint = new Vector2(minVal, 0f);
            while (it != null)
            {
                // The anchor added at the end of the previous call lands at or left of minVal
                // after shifting, so it is removed here and rebuilt on each call.
                if (it.Value.x > minVal)
                {
                    //
                    // Set the y value to the second before first, so it fits the rest of the line
                    //
                    firstPoint.y = it.Value.y;
                    break;
                }

                it = it.Next;
                uiLineRenderer.points.RemoveFirst();
            }

            uiLineRenderer.points.AddFirst(firstPoint);
            
            uiLineRenderer.SetVerticesDirty();
        }

        double DeltaTimeToDeltaX(double t)
        {
            return t / xRange * rectTransform.rect.width;
        }
        
        float ValueToY(float val)
        {
            // Maps yMin..yMax onto the rect's height relative to the pivot. For example, yMin -1,
            // yMax 1, pivot.y 0.5 and height 100 put 0 at 0 and 1 at 50.
            return ((val - yMin) / (yMax - yMin) - rectTransform.pivot.y) * rectTransform.rect.height;
        }

        public override void Clear()
        {
            uiLineRenderer?.points.Clear();
        }
    }
}
