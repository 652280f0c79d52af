/*
 * Scrolling volume graph: each new value shifts bar heights one slot toward the start of the list,
 * and the last bar takes the new value.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Core.UI.ChatAi
{
	public class VolumeDataVisualizer : MonoBehaviour
	{
		[SerializeField] private List<RectTransform> bars;

		public void Reset()
		{
			foreach (var bar in bars)
				bar.localScale = new Vector3(1, 0, 1);
		}

		public void SetVolumeData(float normalizedVolumeData)
		{
			for (var i = 0; i < bars.Count - 1; i++)
				bars[i].localScale = new Vector3(1, bars[i + 1].localScale.y, 1);

			bars[^1].localScale = new Vector3(1, normalizedVolumeData, 1);
		}
	}
}
