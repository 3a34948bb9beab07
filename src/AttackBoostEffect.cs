/*
 * Sizes a UI effect to its wrestler plus a margin and flips an animator "enabled" flag from the
 * match's active-wrestler event, so the effect animates only while its wrestler is the active one.
 * SetWrestler must run before any event arrives, since it subscribes and starts the effect
 * disabled; OnDestroy removes the subscription.
 */
using UnityEngine;
using UnityEngine.UI;

public class AttackBoostEffect : MonoBehaviour
{
	public Image attackBoostOn;
	public Animator animator;
	public float addSize = 60f;

	private Wrestler wrestler;

	public void SetWrestler(Wrestler w)
	{
		wrestler = w;
		// With a wrestler Size of 40 and addSize of 60, both rects become 100 by 100.
		float setSize = wrestler.Size + addSize;

		// resize self and the boost image
		UnityGuiUtils.SetSize(GetComponent<RectTransform>(), new Vector2(setSize, setSize));
		UnityGuiUtils.SetSize(attackBoostOn.rectTransform, new Vector2(setSize, setSize));

		Match.instance.onActiveWrestlerChanged += OnSelectedChange;

		animator.SetBool("enabled", false);
	}

	private void OnSelectedChange(Wrestler newActive, Wrestler oldActive)
	{
		// turn on if changing to wrestler
		if (newActive == wrestler && !animator.GetBool("enabled"))
		{
			OnWrestlerSelected();
		}
		// or turn off if changing from wrestler
		else if (newActive != wrestler && animator.GetBool("enabled"))
		{
			OnWrestlerDeselected();
		}
	}

	private void OnWrestlerSelected()
	{
		animator.SetBool("enabled", true);
	}

	private void OnWrestlerDeselected()
	{
		animator.SetBool("enabled", false);
	}

	void OnDestroy()
	{
		if (Match.instance != null)
		{
			Match.instance.onActiveWrestlerChanged -= OnSelectedChange;
		}
	}
}
