using System;

/// <summary>
/// Shows a bool setting as a labelled toggle with a tooltip; onChanged names a method to call when
/// it changes.
/// </summary>
public class ToggleAttribute : Attribute
{
	public readonly string label;
	public readonly string tooltip;
	public readonly string onChanged;

	public ToggleAttribute(string label, string tooltip = null, string onChanged = null)
	{
		this.label = label;
		this.tooltip = tooltip;
		this.onChanged = onChanged;
	}
}
