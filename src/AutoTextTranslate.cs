/*
 * Replaces each child Text with a localized string. The text already on each child is the key, and
 * the screen name comes from inside the parentheses in the object's name.
 */
using UnityEngine;
using UnityEngine.UI;

class AutoTextTranslate : MonoBehaviour
{
	void Start()
	{
		Translate ();
	}

	public void Translate()
	{
		int index = gameObject.name.IndexOf ("(");
		if (index == -1)
			return;

		// Drops the last character as the closing parenthesis: "Menu(main)" has index 4 and length
		// 10, giving Substring(5, 4) = "main".
		string screen = gameObject.name.Substring (index + 1, gameObject.name.Length - index - 2);
		Debug.Log ("auto translating texts for " + screen);
		
		Text[] texts = gameObject.GetComponentsInChildren<Text> (true);

		for (int i = 0; i < texts.Length; i++) 
		{
			// A child whose name starts with '*' keeps its text as is.
			if(texts[i].name[0] == '*')
				continue;
			
			string str = TextDef.Get (screen, texts [i].text);
			texts [i].text = str;
		}
	}

	/// <summary>
	/// Walks up through the parents and returns the nearest object with this component, or null.
	/// </summary>
	public static AutoTextTranslate Find (GameObject go)
	{
		while (go != null)
		{
			if(go.GetComponent<AutoTextTranslate>() != null)
				return go.GetComponent<AutoTextTranslate>();

			go = go.transform.parent == null ? null : go.transform.parent.gameObject;
		}
		return null;
	}

}
