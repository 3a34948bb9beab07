using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A pooled bubble naming a wrestler's abilities. It has one layout per puck attach point; the
/// controller asks where each would sit and shows the one that fits best.
/// </summary>
public class AbilitiesSpeechBubble : PooledObject<AbilitiesSpeechBubble>
{
	[Serializable]
	public class BubbleData
	{
		public RectTransform layout;
		public Text label;
		public Image icon;
	}

	public BubbleData[] bubbleData;

	public AbilityDef ability { get; private set; }
	public Wrestler wrestler { get; private set; }

	readonly List<AbilityDef> abilities = new List<AbilityDef>();

	public Rect GetPosition(int layoutIndex)
	{
		return Geometry.ToRect(UnityGuiUtils.WorldBounds(bubbleData[layoutIndex].layout));
	}

	public void ClearAbilities()
	{
		abilities.Clear();
		ability = null;
	}

	/// <summary>
	/// Adds the ability to those already shown, in the layout for the given attach point.
	/// </summary>
	public void SetAbility(AbilityDef def, int layoutIndex)
	{
		abilities.Add(def);
		ability = def;
		for (int i = 0; i < bubbleData.Length; ++i)
		{
			bubbleData[i].layout.gameObject.SetActive(i == layoutIndex);
		}
		BubbleData data = bubbleData[layoutIndex];
		if (data.label)
		{
			data.label.text = string.Join("\n", abilities.ConvertAll(a => a.nameEn).ToArray());
		}
		if (data.icon)
		{
			data.icon.sprite = def.GetSprite(true);
		}
	}

	public void SetWrestler(Wrestler wrestler)
	{
		this.wrestler = wrestler;
	}

	public void CloseBubble(Action onClosed)
	{
		ClearAbilities();
		wrestler = null;
		onClosed();
	}
}
