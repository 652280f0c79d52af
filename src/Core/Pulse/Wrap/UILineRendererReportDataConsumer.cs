/*
 * Draws a stored series as a trace in one pass. Init empties the UILineListRenderer's points and
 * feeds every time/value pair in order. Each pair lands at the rect's right edge while earlier
 * points shift left by the elapsed time, with xRange seconds spanning the width. Only the stretch
 * that still fits stays in the list, with an anchor point held at the left edge.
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
    public class UILineRendererReportDataConsumer : MonoBehaviour
    {
        [SerializeField] private float xRange = 10f;
        [SerializeField] private float yMin = -1f;
        [SerializeField] private float yMax = 1f;
        [SerializeField] private UILineListRenderer uiLineRenderer;
        [SerializeField] private RectTransform rectTransform;
        private double _previousTime = 0;

        /// <summary>
        /// Item1 holds the times and Item2 the values; both are read at the same index, up to
        /// Item1's count.
        /// </summary>
        public void Init((DoubleList, DoubleList) data)
        {
            uiLineRenderer.enabled = true;
            uiLineRenderer.points = new LinkedList<Vector2>();
            Clear();
            
            for (var i = 0; i < data.Item1.Count; i++)
            {
                AddPoint(data.Item1.Get(i), data.Item2.Get(i));
            }
        }

        private void AddPoint(double t, double val)
        {
            if (val < -999) val = 0.0;
            // Every stored point shifts left by dt/xRange*width pixels.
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
                // The anchor copies the y of the first point still inside, so the line runs flat
                // from the edge to that point.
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
            // After clamping, yMin lands at -pivot.y*height, the bottom of the rect, and yMax
            // lands at its top.
            return ((val - yMin) / (yMax - yMin) - rectTransform.pivot.y) * rectTransform.rect.height;
        }

        public void Clear()
        {
            uiLineRenderer?.points.Clear();
        }
    }
}
