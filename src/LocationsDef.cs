/*
 * Reads a city name and a country name from one CSV row, each defaulting to an empty string when
 * its cell is missing.
 */
using Brameren;
using UnityEngine;
using static MetaGame;
using Brameren.ReportGenerator;
using SimpleJSON;

public class LocationsDef : MetaDef
{
	// CSV data
	public string cityEn;
    public string CountryEn;
	
	override public void Load(CSVReader csv)
	{
		// Data
		cityEn = csv.Get("cityen", string.Empty);
        CountryEn = csv.Get("countryen", string.Empty);
    }
}
