/*
 * Dialog announcing a granted wrestler. Show opens it and fills in name, reason, puck icon and
 * tier stars. Back is blocked while it is active, and Escape or OnClose hides it and runs the
 * optional callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

class FreeWrestler : MonoBehaviour
{
	public Text message;
	
	public Image icon;
	public GameObject[] stars;

	private OnCloseCallback onClose;

	public delegate void OnCloseCallback();

	void OnEnable()
	{
		ScreenHelper.disableBackCount++;
	}
	
	void OnDisable()
	{
		ScreenHelper.disableBackCount--;
	}

	void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			OnClose();
		}
	}

	public static void Show(WrestlerDef def, string reason, OnCloseCallback callback = null)
	{
		var g = ScreenManager.instance.ShowDialog("FreeWrestler");
		var fw = g.GetComponent<FreeWrestler>();
		// Stored on the instance so OnClose, including the Escape path, can invoke it.
		fw.onClose = callback;

		TextDef.Apply(fw.message, string.Format("YOU'VE BEEN GRANTED\n<color=#2233ff>{0}</color>\n{1}.", def.nameEn.ToUpper(), reason.ToUpper()));		

		fw.icon.sprite = def.GetSprite(WrestlerSpriteType.Puck);

		// Lights the first tier stars, e.g. tier 3 activates indices 0 to 2.
		for(int i=0; i<fw.stars.Length; i++)
		{
			fw.stars[i].SetActive(i < def.tier);
		}
	}

	public void OnClose()
	{
		ScreenManager.instance.HideDialog("FreeWrestler");
		if (onClose != null)
		{
			onClose();
		}
	}
}
