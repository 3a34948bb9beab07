using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a bool setting as a labelled toggle with a tooltip; onChanged names a method to call when
/// it changes.
/// </summary>
public class ToggleAttribute : DebugSettingAttribute
{
	public ToggleAttribute(string label, string tooltip = null, string onChanged = null) : base(label, tooltip, onChanged) {}

	public override GameObject AddUI(RectTransform addTo, object obj, FieldInfo field, Action<string> onExplain)
	{
		var go = base.AddUI("TogglePanel", addTo, obj, field, onExplain);
		var toggle = go.GetComponentInChildren<Toggle>();
		toggle.isOn = (bool) field.GetValue(obj);
		toggle.onValueChanged.AddListener((val)=>{
			field.SetValue(obj, val);
			OnChange(obj);
		});
		return go;
	}
}
