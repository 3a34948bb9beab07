/*
 * Stores two sort-filter choices in PlayerPrefs under "insp" and "tag". Each choice is packed into
 * one int with its inverted flag: the sign carries the inversion and the magnitude carries the
 * filter.
 */
using UnityEngine;

public class FilterSelection 
{

	public int tagTeamFilter = 1;
	public int inspectionFilter = 1;

	public bool tagTeamFilterInverted = false;
	public bool inspectionFilterInverted = false;
	public void Save()
	{
		// Save Inspection Filter
		PlayerPrefs.SetInt("insp", inspectionFilterInverted ? -inspectionFilter : inspectionFilter);
		
		// Save TagTeam Filter
		PlayerPrefs.SetInt("tag", tagTeamFilterInverted ? -tagTeamFilter : tagTeamFilter);
	}

	public void Load()
	{
		inspectionFilter = PlayerPrefs.GetInt("insp", 1);

		// Load TagTeam Filter
		tagTeamFilter = PlayerPrefs.GetInt("tag", 1);

		// A stored -3 loads as filter 3 with inverted true. A filter of 0 can't carry the flag,
		// since -0 is 0.
		inspectionFilterInverted = false;
		if (inspectionFilter < 0)
		{
			inspectionFilter = -inspectionFilter;
			inspectionFilterInverted = true;
		}

		tagTeamFilterInverted = false;
		if (tagTeamFilter < 0)
		{
			tagTeamFilter = -tagTeamFilter;
			tagTeamFilterInverted = true;
		}
	}
}
