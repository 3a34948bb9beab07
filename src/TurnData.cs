/*
 * A serialized message carrying a BoutSetting after the base fields, tagged with the TurnData
 * type. The reading constructor and Serialize must keep the same order: base fields first, then
 * setting.
 */
using UnityEngine;
using System.IO;

public class TurnData : SerializedData
{
	public BoutSetting setting;
	
	public TurnData(BoutSetting setting) 
	{
		this.setting = setting;
	}

	public TurnData(BinaryReader readFrom) : base(readFrom)
	{
		setting = new BoutSetting(readFrom);
	}

	public override SerializedDataType DataType { get { return GetSerializedDataType(); }}
	public static SerializedDataType GetSerializedDataType() { return global::SerializedDataType.TurnData; }
	public override void Serialize(BinaryWriter writeTo) 
	{ 
		base.Serialize(writeTo);
		setting.Serialize(writeTo);
	}
	
	public override string ToString()
	{
		return string.Format("[TurnData base={0}, setting={1}]", base.ToString(), setting);
	}
}
