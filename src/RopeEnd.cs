/*
 * One end of a rope that a wrestler can pick up and carry. While held, the end is hidden and
 * parented to its holder, and it listens to the holder's health, so any damage or death drops it
 * back under its former parent. No one can take an end that is fixed or already held. The wrestler
 * who dropped it must wait noRepickupTime seconds, and a wrestler the rope reports as holding it
 * is refused.
 */
using UnityEngine;
using UnityEngine.UI;

public class RopeEnd : Pickup, IPickup
{
	public Sprite fixedSprite;
	public Sprite normalSprite;
	
	Rope _rope;
	Image _image;
	Transform _origParent;
	Wrestler _holder;
	
	Wrestler _justDroppedWrestler;
	float _dropTime;
	bool _isFixed;

	public float noRepickupTime = 2f;
	
	void Awake()
	{
		_image = GetComponent<Image>();
	}

	public void SetRope(Rope rope, int idx)
	{
		_rope = rope;
		transform.SetParent(_rope.transform.parent, true);
	}

	public bool IsHeldBy(Wrestler w)
	{
		return _holder == w;
	}

	public void SetFixed(bool val)
	{
		_isFixed = val;
		_image.sprite = _isFixed ? fixedSprite : normalSprite;
    }

	protected override void CheckPickup(Collider2D other)
	{
		if(_holder == null && !_isFixed)
		{
			CheckPickup(other, w => {
				_image.enabled = false;
				_origParent = transform.parent;
				transform.SetParent(w.transform, true);
				transform.localPosition = Vector3.zero;
				_holder = w;
				// Unsubscribed in Drop, so each holder has exactly one handler attached.
				_holder.health.onHealthChanged += CheckDropRope;
			},
			w => (w != _justDroppedWrestler || Time.time - _dropTime > noRepickupTime) && !_rope.IsHeldBy(w) // prevent immediate re-pickup
			);
		}
	}

	void CheckDropRope(WrestlerHealth health, int delta, WrestlerHealth.DamageMessage msg)
	{
		// A negative delta is damage; healing alone keeps the rope held.
		if (delta < 0 || health.dead)
			Drop();
	}

	void Drop()
	{
		_image.enabled = true;
		transform.SetParent(_origParent, true);
		_justDroppedWrestler = _holder;
		_holder.health.onHealthChanged -= CheckDropRope;
		_holder = null;
		_dropTime = Time.time;
	}

	void OnDestroy()
	{
		// Drops on destroy so the holder's health event no longer points at this object.
		if (_holder)
			Drop();
	}

	bool IPickup.DestroyBetweenRounds { get { return DestroyBetweenRounds; } }
}
