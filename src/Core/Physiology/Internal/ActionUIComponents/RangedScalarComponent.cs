using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Physiology.Internal.ActionUIComponents
{
    /// <summary>
    /// Editor row for a number between Min and Max: a slider and a text field kept in step. Every
    /// change is reported as an edit bracketed by the start/end callbacks, so the caller can hold
    /// off applying while the user is still moving the value.
    /// </summary>
    public class RangedScalarComponent : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI titleTMP;
        [SerializeField] private Slider slider;
        [SerializeField] private TMP_InputField inputField;

        private double _min;
        private double _max;
        private double _value;

        public double Value => _value;

        public RangedScalarComponent Init(double min, double value, double max, string title)
        {
            _min = Math.Min(min, max);
            _max = Math.Max(min, max);
            _value = Clamp(value);

            titleTMP.text = title;
            slider.minValue = (float)_min;
            slider.maxValue = (float)_max;
            slider.SetValueWithoutNotify((float)_value);
            inputField.contentType = TMP_InputField.ContentType.DecimalNumber;
            inputField.SetTextWithoutNotify(Format(_value));
            return this;
        }

        public RangedScalarComponent AddListener(Action<double> onValueChanged, Action onEditStarted, Action onEditEnded)
        {
            slider.onValueChanged.AddListener(sliderValue =>
            {
                onEditStarted?.Invoke();
                _value = Clamp(sliderValue);
                inputField.SetTextWithoutNotify(Format(_value));
                onValueChanged?.Invoke(_value);
                onEditEnded?.Invoke();
            });

            inputField.onSelect.AddListener(_ => onEditStarted?.Invoke());
            inputField.onEndEdit.AddListener(text =>
            {
                // Unreadable text falls back to the last value; readable text is clamped to the range.
                if (double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
                    _value = Clamp(parsed);

                inputField.SetTextWithoutNotify(Format(_value));
                slider.SetValueWithoutNotify((float)_value);
                onValueChanged?.Invoke(_value);
                onEditEnded?.Invoke();
            });
            return this;
        }

        private double Clamp(double value) => Math.Min(Math.Max(value, _min), _max);

        private static string Format(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
