/*
 * Reskins the arena. SetSprites copies each assigned sprite onto the ring, outside ring, logo,
 * turnbuckles and ropes, and always applies ringColor. Start targets Arena.instance, while Apply
 * searches the scene for an Arena. Each LateUpdate switches every rope image whose current sprite
 * shares a name with an entry in ropesSprite to that entry, so same-named rope sprites set later
 * are replaced by this set's versions.
 */
using UnityEngine;

public class RingImageSwap : MonoBehaviour
{
	public Sprite outsideRingSprite;
	public Sprite ringSprite;
	public Sprite logoSprite;
	public Sprite turnbuckleSprite;

	public Color ringColor = new Color(1f, 1f, 1f);

	public Sprite[] ropesSprite;

	void Start()
	{
		SetSprites(Arena.instance);
	}

	void SetSprites(Arena arena)
	{
		if (ringSprite)
		{
			arena.ring.sprite = ringSprite;
		}

		if (outsideRingSprite)
		{
			arena.outsideRing.sprite = outsideRingSprite;
		}

		if (logoSprite)
		{
			arena.logo.sprite = logoSprite;
		}

		if (turnbuckleSprite)
		{
			for (int i = 0; i < arena.turnbuckles.Length; i++)
			{
				UnityEngine.UI.Image turnbuckle = arena.turnbuckles[i];
				turnbuckle.sprite = turnbuckleSprite;
			}
		}

		// Every rope image starts on the first sprite of the set.
		if (ropesSprite != null && ropesSprite.Length > 0)
		{
			for (int i = 0; i < arena.ropeImages.Length; i++)
			{
				UnityEngine.UI.Image ropeUIImage = arena.ropeImages[i];
				ropeUIImage.sprite = ropesSprite[0];
			}
		}

		// Applied even when no sprites are assigned; the default is white.
		arena.ring.color = ringColor;
	}

	[Button("Apply")] public bool debugApply;

	public void Apply() 
	{
		Arena arena = FindObjectOfType<Arena>();

		SetSprites(arena);	
	}

	void LateUpdate()
	{
		if (ropesSprite != null && ropesSprite.Length > 0)
		{
			for (int i = 0; i < Arena.instance.ropeImages.Length; i++)
			{
				UnityEngine.UI.Image ropeUIImage = Arena.instance.ropeImages[i];
				string spriteName = ropeUIImage.sprite.name;

				Sprite swapWithSprite = System.Array.Find(ropesSprite, (item) => item.name == spriteName);
				
				if (swapWithSprite)
				{
					ropeUIImage.sprite = swapWithSprite;
				}
			}
		}
	}
}
