/*
 * Credits data and screen: each CSV row yields a name and a header flag, and the screen clones a
 * header or name template per entry, in list order, under the list transform.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsDef : MetaGame.MetaDef
{
	public string name;
	public bool isHeader;
	
	public override void Load(Brameren.CSVReader csv)
	{
		name = csv.Get("name", string.Empty);
		// A missing column falls back to an empty string, so the flag is true only for text equal
		// to "true", ignoring case.
		isHeader = csv.Get("isheader", string.Empty).ToLower() == "true";
	}
}

public class Credits : MonoBehaviour {
	public Text nameEntryTemplate;
	public Text headerEntryTemplate;
	public Transform list;

	private void Awake() {
		// Templates are hidden first, so clones start inactive and are shown only after parenting;
		// the templates themselves never display.
		nameEntryTemplate.gameObject.SetActive(false);
		headerEntryTemplate.gameObject.SetActive(false);
		foreach (CreditsDef credit in MetaGame.meta.credits)
		{
			Text entry;
			if (credit.isHeader)
			{
				entry = Instantiate(headerEntryTemplate);
				entry.text = string.Format( "{0}", credit.name);
			}
			else
			{
				entry = Instantiate(nameEntryTemplate);
				entry.text = credit.name;
			}
			// Passing false keeps the template's local layout values instead of preserving its
			// world position.
			entry.transform.SetParent(list, false);
			entry.gameObject.SetActive(true);
		}
	}
}
