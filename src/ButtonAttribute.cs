using System;

/// <summary>
/// Marks an inspector field as a button that calls the named method: [Button("Method")],
/// [Button("Method", "Label")], or [Button("Method", arg1, arg2)].
/// </summary>
public class ButtonAttribute : Attribute
{
	public readonly string methodName;
	public readonly string label;
	public readonly object[] args;

	public ButtonAttribute(string methodName)
	{
		this.methodName = methodName;
		this.label = methodName;
	}

	public ButtonAttribute(string methodName, string label)
	{
		this.methodName = methodName;
		this.label = label;
	}

	public ButtonAttribute(string methodName, object arg1, object arg2)
	{
		this.methodName = methodName;
		this.label = methodName;
		this.args = new object[] { arg1, arg2 };
	}
}
