/*
 * Builds a debug-settings slider panel for an enum field, mapping each slider step to one declared
 * enum name and writing the chosen member back through reflection before calling the change hook.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class EnumAttribute : DebugSettingAttribute {

	public EnumAttribute(string label, string explanation = null, string onChange = null) : base(label, explanation, onChange) {}

	public override GameObject AddUI(RectTransform addTo, object obj, FieldInfo field, Action<string> onExplain) {
		var newPanel = AddUI("EnumPanel", addTo, obj, field, onExplain);
		var enumType = field.FieldType;
		var slider = newPanel.GetComponentInChildren<Slider>();
		slider.minValue = 2;
		// The range runs from 2 to count+1, so step minus 2 is an array index; three members give
		// steps 2 to 4.
		slider.maxValue = Enum.GetValues(enumType).Length + slider.minValue - 1;
		slider.value = GetIndex(enumType, Convert.ToInt32(field.GetValue(obj))) + slider.minValue;
		var valueText = Child<Text>(newPanel, "ValueText");
		valueText.text = Enum.GetNames(enumType)[(int)slider.value - (int)slider.minValue].ToString();
		slider.onValueChanged.AddListener((float val) => {
			// Names and values share declaration order, so this index matches GetIndex's.
			var newValue = Enum.GetNames(enumType)[(int)slider.value - (int)slider.minValue];
			field.SetValue(obj, Enum.Parse(enumType, newValue));
			valueText.text = newValue.ToString();
			OnChange(obj);
		});
		return newPanel;
	}

	/// <summary>
	/// Compares integer values in declaration order; with duplicate values the first match wins,
	/// and -1 means none matched.
	/// </summary>
	private int GetIndex(Type enumType, int curValue) {
		var values = Enum.GetValues(enumType);
		for (var i = 0; i < values.Length; i++) {
			var value = Convert.ToInt32(values.GetValue(i));
			if (value == curValue) return i;
		}
		return -1;
	}
}
