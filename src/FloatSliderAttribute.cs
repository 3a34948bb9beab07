/*
 * Builds a slider control for a float field through the base AddUI on a FloatSliderPanel and
 * limits it to the range given to the constructor. Each slider change is written back into the
 * field, then OnChange runs and the value text is refreshed to three decimals.
 */
using System;
using UnityEngine;
using System.Reflection;
using Object=System.Object;
using UnityEngine.UI;


public class FloatSliderAttribute : DebugSettingAttribute
{
	float min, max;
	
	public FloatSliderAttribute(string label, float min, float max, string explanation = null, string onChange = null):base(label, explanation, onChange)
	{
		this.min = min;
		this.max = max;
	}

	public override GameObject AddUI(RectTransform addTo, object obj, FieldInfo field, System.Action<string> onExplain)
	{
		var go = base.AddUI("FloatSliderPanel", addTo, obj, field, onExplain);
		
		var slider = go.GetComponentInChildren<Slider>();
		slider.minValue = min;
		slider.maxValue = max;
		slider.value = (float) field.GetValue(obj);
		// A field value of exactly 1 is shown on the slider as 0.9999. The listener is attached
		// afterwards, so this moves only the slider and leaves the field unchanged.
		if(slider.value == 1f)
			slider.value = 0.9999f;
		var text = this.Child<Text>(go, "ValueText");
		
		text.text = slider.value.ToString("F3");
		// The text reads slider.value, so it shows the value after the slider's own clamping to
		// min and max.
		slider.onValueChanged.AddListener((val)=>{
			field.SetValue(obj, val);
			OnChange(obj);
			text.text = slider.value.ToString("F3");
		});
		
		return go;
	}
}
