/*
 * Shows one boss puck; once the boss is beaten, the puck is greyed with the cleared material and
 * marked with the cleared icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class BossChecklistItem : MonoBehaviour
{
	public Image avatar;
    public Image background;
	public GameObject clearedIcon;
	public Material clearedMaterial;
    public void SetBoss(WrestlerDef def, bool cleared)
	{
        clearedIcon.SetActive(cleared);
		avatar.sprite = GetSprite (def);
		Material mat = cleared ? clearedMaterial : null;
		// A null material puts the default back, so a reused item loses an earlier cleared look.
		background.material = mat;
		avatar.material = mat;
	}

    public static Sprite GetSprite(WrestlerDef wdef)
	{
        // The wrestler id must parse as an integer, because it indexes the puck sprite array
        // directly.
        return MetaGame.pucks.sprites[int.Parse(wdef.id)];
	}
}
