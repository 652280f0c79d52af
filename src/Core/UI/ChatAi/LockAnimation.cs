/*
 * Hint graphic whose height follows the record button's remaining distance to the lock position.
 * The first call caches the starting height as the minimum.
 */
using UnityEngine;
using UnityEngine.UI;

#nullable enable
namespace Core.UI.ChatAi
{
	public class LockAnimation : MonoBehaviour
	{
		[SerializeField] private Image image;
		
		[SerializeField] private Sprite lockingSprite;
		[SerializeField] private Sprite lockSprite;

		[SerializeField] private GameObject arrow;

		private RectTransform? _rectTransform;
		private float _lockAnimationMinHeight;

		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}

		public void UpdateHeight(float buttonDistanceToMaxY)
		{
			Init();

			_rectTransform!.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, _lockAnimationMinHeight + buttonDistanceToMaxY);

			// For example, a distance of 3 shows the lock sprite and hides the arrow, while 20
			// shows the locking sprite and the arrow.
			var locked = buttonDistanceToMaxY is >= 0 and < 5f;
			arrow.SetActive(!locked);
			image.sprite = locked ? lockSprite : lockingSprite;
		}

		private void Init()
		{
			if (_rectTransform)
				return;
			
			_rectTransform = GetComponent<RectTransform>();
			_lockAnimationMinHeight = _rectTransform.sizeDelta.y;
		}
	}
}
