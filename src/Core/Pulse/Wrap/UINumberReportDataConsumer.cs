/*
 * Writes the last value of a stored series into a text field, scaled, formatted to decimals places
 * and wrapped in prefix and suffix.
 */
using Pulse.Unity;
using TMPro;
using UnityEngine;

namespace Core.Pulse.Wrap
{
	/// <summary>
	/// This class consumes a data and show it as a number
	/// </summary>
	public class UINumberReportDataConsumer : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI textMeshPro;
		
		public uint decimals = 0;

		public void SetData((DoubleList, DoubleList) data)
		{
			var idx = data.Item2.Count - 1;
			var val = data.Item2.Get(idx);
			// Below -999 the text is a bare dash, without prefix or suffix.
			if (val < -999)
			{
				textMeshPro.text = "-";
				return;
			}

			val *= multiplier;
			var format = "F" + decimals;
			var num = val.ToString(format);
			textMeshPro.text = prefix + num + suffix;
		}

		public string prefix = "";
		public string suffix = "";
		public float multiplier = 1f;
	}
}
