/*
 * Holds one tier row: an integer tier number and its name, read from the CSV.
 */
using UnityEngine;
using Brameren;


public class TierDef : MetaGame.MetaDef
{
	public int tier;
	public string name;

	public TierDef() {}

	public override void Load(CSVReader csv)
	{
		tier = int.Parse(csv.Get("tier", string.Empty));
		name = csv.Get("name", string.Empty);
	}
}
