/*
 * Draws a polyline on a UI canvas as one quad for each pair of consecutive entries in points, each
 * quad widened to lineThickness across the segment. Callers change points and then mark the
 * vertices dirty; Unity then calls OnPopulateMesh, which rebuilds the whole mesh from the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Core.Pulse.Wrap
{
	[RequireComponent(typeof(RectTransform))]
	public class UILineListRenderer : UIPrimitiveBase
	{		
		public float LineThickness
		{
			get => lineThickness;
			// Marking the graphic dirty makes Unity rebuild the mesh at the new width.
			set
			{
				lineThickness = value;
				SetAllDirty();
			}
		}
		
		[SerializeField, Tooltip("Thickness of the line")] private float lineThickness = 2;
		public LinkedList<Vector2> points = new LinkedList<Vector2>();

		private Vector2[] _vertices = new Vector2[4];
		private UIVertex[] _vbo = new UIVertex[4];
		private UIVertex _vert = UIVertex.simpleVert;

		static Vector2 UV_TOP_CENTER_LEFT = new Vector2(0.5f, 0.0f);
		static Vector2 UV_TOP_CENTER_RIGHT = new Vector2(0.5f, 0.0f);
		static Vector2 UV_BOTTOM_CENTER_LEFT = new Vector2(0.5f, 1.0f);
		static Vector2 UV_BOTTOM_CENTER_RIGHT = new Vector2(0.5f, 1.0f);
		static Vector2[] middleUvs = {UV_TOP_CENTER_LEFT, UV_BOTTOM_CENTER_LEFT, UV_BOTTOM_CENTER_RIGHT, UV_TOP_CENTER_RIGHT};
		private Vector2 start, end, offset = new Vector2();
	
		private void PopulateMesh(VertexHelper vh)
		{
			var uiSize = rectTransform.pivot;
			var offX = -uiSize.x;
			var offY = -uiSize.y;
			var it = points.First;

			// With a single point there is no Next, so no quad is drawn.
			while (it.Next != null)
			{
				var a = it.Value;
				var b = it.Next.Value;
				start.x = a.x + offX;
				start.y = a.y + offY;

				end.x = b.x + offX;
				end.y = b.y + offY;

				it = it.Next;
			
				// This is the segment's perpendicular, scaled to half the thickness. For example,
				// (0,0)→(10,0) with thickness 2 gives offset (0,1) and corners (0,-1), (0,1),
				// (10,1), (10,-1).
				offset.x = start.y - end.y;
				offset.y = end.x - start.x;
				offset = offset.normalized * lineThickness / 2;

				_vertices[0].x = start.x - offset.x;
				_vertices[0].y = start.y - offset.y;

				_vertices[1].x = start.x + offset.x;
				_vertices[1].y = start.y + offset.y;

				_vertices[2].x = end.x + offset.x;
				_vertices[2].y = end.y + offset.y;

				_vertices[3].x = end.x - offset.x;
				_vertices[3].y = end.y - offset.y;

				for (var i = 0; i < 4; i++)
				{
					_vert.color = color;
					_vert.position = _vertices[i];
					_vert.uv0 = middleUvs[i];
					_vbo[i] = _vert;
				}
			
				vh.AddUIVertexQuad(_vbo);
			}

			// A mesh past 64000 vertices, which is 16000 segments, is logged and emptied instead
			// of drawn.
			if (vh.currentVertCount > 64000)
			{
				Debug.LogError("Max Verticies size is 64000, current mesh verticies count is [" + vh.currentVertCount +
				               "] - Cannot Draw");
				vh.Clear();
			}
		}
	
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			if (points == null || points.Count <= 0)
				return;

			PopulateMesh(vh);
		}
	}
}
