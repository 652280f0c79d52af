/*
 * Shows the newest sample of its data field as text, scaled by multiplier, rounded to decimals
 * places and wrapped in prefix and suffix. It refreshes at most frequency times per second of
 * Time.time; for example, 4 means every 0.25 s, and 0 means every frame.
 */
using Pulse;
using Pulse.Unity;
using TMPro;
using UnityEngine;

namespace Core.Pulse.Wrap
{
	/// <summary>
	/// This class consumes a data and show it as a number
	/// </summary>
	/// 
	[RequireComponent(typeof(TextMeshProUGUI))]
	public class UINumberDataConsumer : DataConsumer
	{
		public uint decimals = 0;
		[Range(0, 120)]
		public float frequency;
			
		private TextMeshProUGUI _textMeshPro;
		private float _previousTime;
		
		void Start()
		{
			_textMeshPro = gameObject.GetComponent<TextMeshProUGUI>();
		}

		protected override void UpdateFromPulse(DoubleList times, DoubleList values) {

			var curTime = Time.time;
			if (frequency > 0.0f && curTime < _previousTime + 1.0f / frequency) return;
			_previousTime = curTime;

			var idx = values.Count - 1;
			var val = values.Get(idx);
			if (val < -999)
			{
				_textMeshPro.text = prefix + "-" + suffix;
				return;
			}

			val *= multiplier;
			// For example, multiplier 1 and decimals 1 turn 72.46 into "72.5".
			var format = "F" + decimals;
			var num = val.ToString(format);
			_textMeshPro.text = prefix + num + suffix;
		}

		public string prefix = "";
		public string suffix = "";
		public float multiplier = 1f;
	}
}
