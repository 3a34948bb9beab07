/*
 * Holds one pickup rate row: an id, a group id and four float rates read from the CSV. A rate cell
 * that is empty or not a number makes float.Parse throw.
 */
using UnityEngine;
using Brameren;

public class PickupRateDef : MetaGame.MetaDef
{
    public string pickupRateId;
    public string pickupGroupId;
    public float chairRate;
    public float healthRate;
    public float charmRate;
    public float moneyRate;

    public override void Load(CSVReader csv)
    {
        pickupRateId = csv.Get("pickuprateid", string.Empty);
		pickupGroupId = csv.Get("pickupgroupid", string.Empty);
		chairRate = float.Parse(csv.Get("chairrate", string.Empty));
		healthRate = float.Parse(csv.Get("healthrate", string.Empty));
		charmRate = float.Parse(csv.Get("charmrate", string.Empty));
		moneyRate = float.Parse(csv.Get("moneyrate", string.Empty));
    }
}
