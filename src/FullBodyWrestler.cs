/*
 * Shows a wrestler's full-body sprite scaled by the definition's body scale, and with useOffset
 * shifted horizontally by its offset. Optional debug input fields display these values; when
 * edited, they write back into the definition and redraw.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FullBodyWrestler : MonoBehaviour
{
	public Image fullBodyImage;
	public InputField debugScale;
	public InputField debugOffset;

	public bool useOffset;

	internal WrestlerCard wrestler;
	internal WrestlerDef wrestlerDef;

	void OnEnable()
	{
		if (debugScale != null)
		{
			debugScale.gameObject.SetActive(DebugMenu.showFullBodyScaleParameter);
		}

		if (debugOffset != null)
		{
			debugOffset.gameObject.SetActive(DebugMenu.showFullBodyScaleParameter);
		}
	}

	public void SetWrestler(WrestlerCard w)
	{
		this.wrestler = w;
		// A null card clears the definition too, which falls back to the default sprite.
		SetWrestlerDef(w == null ? null : w.def);
	}

	public void SetWrestlerDef(WrestlerDef def)
	{
		this.wrestlerDef = def;
		if (this.debugScale != null && def != null)
		{
			this.debugScale.text = string.Format("{0}", def.bodyScale);
		}

		if (this.debugOffset != null && def != null)
		{
			this.debugOffset.text = string.Format("{0}", def.BodyOffset);
		}

		fullBodyImage.sprite = GetSprite(def);
		// Without a definition the image is kept at scale 1.
		float scale = 1;
		if (def != null)
		{
			scale = def.bodyScale;
		}

		if (useOffset && def != null)
		{
			fullBodyImage.rectTransform.localPosition = new Vector3(def.BodyOffset, 0, 0);  
		}

		fullBodyImage.rectTransform.localScale = new Vector3(scale, scale, scale);
	}

	public static Sprite GetSprite(WrestlerDef wdef)
	{
		// Default art for a missing definition.
		if (wdef == null) return Resources.Load<Sprite>("card_001");
		return wdef.GetSprite(WrestlerSpriteType.FullBody);
	}

	public void OnEditDebugScaleDone()
	{
		try
		{
			// A parse failure throws before the assignment, so the definition keeps its old scale
			// and the error is logged.
			wrestlerDef.bodyScale = float.Parse(debugScale.text);
			SetWrestlerDef(wrestlerDef);
		}
		catch(Exception e)
		{
			Debug.LogErrorf(this, "/({0}): Exception e={1}", this, e);
		}
	}

	public void OnEditOffsetDone()
	{
		try
		{
			wrestlerDef.BodyOffset = float.Parse(debugOffset.text);
			SetWrestlerDef(wrestlerDef);
		}
		catch(Exception e)
		{
			Debug.LogErrorf(this, "/({0}): Exception e={1}", this, e);
		}
	}
}
