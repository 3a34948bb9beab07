/*
 * Shows a boss taunt panel before a bout. SetupTaunt fills the checklist, portrait, boss name,
 * taunt line and location from a match and bout, and ShowTaunt and Hide switch the panel on and
 * off. Turning it on plays the taunt audio and turning it off plays the exit audio, each only if
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapTaunt : MonoBehaviour 
{ 
	public BossChecklistWidget bossChecklist;
	public AudioSequence tauntAudio;
	public AudioSequence tauntExitAudio;
	public Image bossImage;
	public Text bossName;
	public Text tauntText;
	public Text locationName;
	// Use this for initialization
	void Start () 
	{

	}

	// Update is called once per frame
	void Update () 
	{

	}

	public void SetupTaunt( MatchDef mdef, BoutDef boutDef )
	{
        bossChecklist.gameObject.SetActive(true);
        bossChecklist.SetMatch(mdef, boutDef.type);

        bossImage.sprite = FullBodyWrestler.GetSprite( mdef.bossDef );
		bossName.text = mdef.bossDef.nameEn;
		tauntText.text = boutDef.tauntEn;
		// The location shows the match's English name followed by a fixed " CHAMPIONSHIP" suffix.
		locationName.text = mdef.nameEn + " CHAMPIONSHIP";
	}

	public void ShowTaunt()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

    void OnEnable()
    {
        if( tauntAudio != null )
        {
            tauntAudio.Play(null, null);
        }
    }

    void OnDisable()
    {
        if( tauntExitAudio != null )
        {
            tauntExitAudio.Play(null, null);
        }
    }
}
