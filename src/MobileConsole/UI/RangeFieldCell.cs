/*
 * Edits a numeric field of a command with a slider. ParseData reads the field by reflection, takes
 * the slider bounds from its Range attribute and shows the current value. Slider changes write the
 * value back to the field in the field's own type, then notify the base cell. _fieldInfo and
 * _command must be set before ParseData runs.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MobileConsole.UI
{
    public class RangeFieldCell : BaseFieldCell
    {
        [SerializeField] private TextMeshProUGUI _fieldName;
        [SerializeField] private RelativeSlider _slider;
        [SerializeField] private TextMeshProUGUI _textValue;

        private void Start()
        {
            _slider.onValueChanged.AddListener(OnValueChanged);
        }

        public override void ParseData()
        {
            if (!_fieldInfo.FieldType.IsNumericType())
            {
                throw new Exception("Not numeric");
            }

            var attribute = (RangeAttribute[]) _fieldInfo.GetCustomAttributes(typeof(RangeAttribute), false);
            if (attribute.Length == 0)
            {
                throw new Exception("No range attribute, must be a problem");
            }
            
            var useRelative = _fieldInfo.GetCustomAttributes(typeof(RelativeRangeAttribute), false);
            // A RelativeRangeAttribute on the field only switches the slider's useRelative flag.
            _slider.useRelative = useRelative.Length > 0;

            var value = Convert.ToSingle(_fieldInfo.GetValue(_command));
            // Integer-like fields snap the slider to whole numbers; only float and double fields
            // allow fractions.
            _slider.wholeNumbers = _fieldInfo.FieldType != typeof(float) && _fieldInfo.FieldType != typeof(double);
            _slider.minValue = attribute[0].min;
            _slider.maxValue = attribute[0].max;
            // Clamping keeps the slider inside the bounds, e.g. a stored 150 with Range(0, 100)
            // puts the slider at 100, while the label below still shows 150.00.
            _slider.value = Mathf.Clamp(value, attribute[0].min, attribute[0].max);
            _textValue.text = value.ToString("N2");
        }

        private void OnValueChanged(float value)
        {
            _textValue.text = value.ToString("N2");
            // Convert.ChangeType turns the slider's float back into the field's type, e.g. 3.0
            // becomes an int 3 for an int field.
            _fieldInfo.SetValue(_command, Convert.ChangeType(value, _fieldInfo.FieldType));
            
            base.OnValueChanged();
        }

        protected override void SetName(string name)
        {
            _fieldName.text = name;
        }

        public override void SetHeaderOffset(float offset)
        {
            _fieldName.margin = new Vector4(offset, 0, 0, 0);
        }
    }
}
