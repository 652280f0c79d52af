using UnityEngine;
using UnityEngine.EventSystems;

namespace CoreNonVr.PlayerManager.Joystick
{
	/// <summary>
	/// On-screen stick: a handle dragged inside a round background. input is the handle offset
	/// divided by the background radius, so it lies in the unit circle; values inside the dead zone
	/// read as zero.
	/// </summary>
	public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
	{
		[SerializeField] protected RectTransform background;
		[SerializeField] protected RectTransform handle;
		[SerializeField] private float handleRange = 1f;
		[SerializeField] private float deadZone;
		[SerializeField] private AxisOptions axisOptions = AxisOptions.Both;

		protected Vector2 input = Vector2.zero;

		public float Horizontal => axisOptions == AxisOptions.Vertical ? 0f : input.x;
		public float Vertical => axisOptions == AxisOptions.Horizontal ? 0f : input.y;
		public Vector2 Direction => new Vector2(Horizontal, Vertical);

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			OnDrag(eventData);
		}

		public void OnDrag(PointerEventData eventData)
		{
			var area = background != null ? background : (RectTransform)transform;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, eventData.pressEventCamera, out var local))
			{
				return;
			}

			var radius = area.sizeDelta / 2f;
			var raw = new Vector2(radius.x > 0 ? local.x / radius.x : 0f, radius.y > 0 ? local.y / radius.y : 0f);
			if (raw.magnitude > 1f)
			{
				raw = raw.normalized;
			}

			input = raw.magnitude < deadZone ? Vector2.zero : raw;
			if (handle != null)
			{
				handle.anchoredPosition = new Vector2(input.x * radius.x, input.y * radius.y) * handleRange;
			}
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			input = Vector2.zero;
			if (handle != null)
			{
				handle.anchoredPosition = Vector2.zero;
			}
		}
	}
}
