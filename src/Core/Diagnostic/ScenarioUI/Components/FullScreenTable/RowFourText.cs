/*
 * Shows one table row of four text cells; a single call fills all four labels and gives them one
 * shared font style.
 */
using TMPro;
using UnityEngine;

namespace Core.Diagnostic.ScenarioUI.Components.FullScreenTable
{
	public class RowFourText : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI label1;
		[SerializeField] private TextMeshProUGUI label2;
		[SerializeField] private TextMeshProUGUI label3;
		[SerializeField] private TextMeshProUGUI label4;

		/// <summary>
		/// Each label gets its own string, but isBold applies to all four; cells cannot be styled
		/// one by one.
		/// </summary>
		public void SetText(string text1, string text2, string text3, string text4, bool isBold)
		{
			label1.text = text1;
			label2.text = text2;
			label3.text = text3;
			label4.text = text4;

			var fontStyle = isBold ? FontStyles.Bold : FontStyles.Normal;

			label1.fontStyle = fontStyle;
			label2.fontStyle = fontStyle;
			label3.fontStyle = fontStyle;
			label4.fontStyle = fontStyle;
		}
	}
}
