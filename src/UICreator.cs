/*
 * Builds a debug settings panel for objects of type T. For each public instance field of T
 * carrying a DebugSettingAttribute, it instantiates a DebugControlContainer prefab, stacks it
 * downward below topOffset and lets the attribute fill it with a control. Subclasses supply the
 * object whose fields the controls read and write. Explanation requests are shown in
 * explanationPanel's ExplanationText when that panel is set.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

//Attach any of these to rect transforms and start will cause it to build buttons for any fields with valid attributes inheriting
//DebugSettingAttribute.

public abstract class UICreator<T> : MonoBehaviour 
{
	public RectTransform explanationPanel;
	
	/// <summary>
	/// The returned object is passed to every control, which reads and writes T's fields on it
	/// through FieldInfo.
	/// </summary>
	public abstract object GetObject();
	
	public float topOffset = 50;
	public float spacing = 5;
		
	public virtual void Start ()
	{
		var rect = GetComponent<RectTransform>();
		AddUI(rect, GetObject());
	}
	
	void Update () 
	{	
	}
	
	/// <summary>
	/// Destroy is deferred to the end of the frame, so the old children still exist while the new
	/// ones are added.
	/// </summary>
	public void RecreateUI()
	{
		var myRect = GetComponent<RectTransform>();
		foreach(Transform rect in myRect)
		{
			Destroy(rect.gameObject);
		}
		
		AddUI(myRect, GetObject());
	}
	
	
	public void AddUI(RectTransform rect, object obj)
	{
		var type = typeof(T);
		
		var debugControlContainerPrefab = (GameObject) Resources.Load("DebugControlContainer");
		
		var offset = -topOffset;
		foreach(var field in type.GetFields(System.Reflection.BindingFlags.Public |
			System.Reflection.BindingFlags.Instance))
		{
			// A field with several such attributes gets one container per attribute.
			var attrs = field.GetCustomAttributes(typeof(DebugSettingAttribute), true);
		
			foreach(var attrib in attrs)
			{
				var dsetting = (DebugSettingAttribute)attrib;
				var panel = Object.Instantiate<GameObject>(debugControlContainerPrefab);
				
				var panelRect = panel.GetComponent<RectTransform>();
				panelRect.SetParent(rect, false);
				
				panelRect.anchoredPosition = new Vector2(panelRect.anchoredPosition.x, offset);
				// Each container moves the next one down by its own height plus spacing: with
				// topOffset 50, height 30 and spacing 5, containers sit at -50, -85 and -120.
				offset -= (panelRect.rect.height + spacing);
				
				dsetting.AddUI(panelRect, obj, field, delegate(string exp) {
					if(explanationPanel)
					{
						explanationPanel.transform.FindRecursively("ExplanationText").GetComponent<UnityEngine.UI.Text>().text = exp;
						explanationPanel.gameObject.SetActive(true);
					}
				});
			}
		}
	}
}

public class DestroyBetweenRounds : MonoBehaviour {

	void Update () {
	
	}
}
