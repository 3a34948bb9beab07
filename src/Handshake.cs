/*
 * A serialized message carrying a BoutSetting after the base fields. The reading constructor reads
 * the setting straight after the base data, so Serialize must keep the same order: base first,
 * then setting.
 */
using UnityEngine;
using System.IO;

public class Handshake : SerializedData
{
	public BoutSetting setting;
	
	public Handshake(BoutSetting setting) 
	{
		this.setting = setting;
	}

	public Handshake(BinaryReader readFrom) : base(readFrom)
	{
		setting = new BoutSetting(readFrom);
	}

	public override SerializedDataType DataType { get { return GetSerializedDataType(); }}
	public static SerializedDataType GetSerializedDataType() { return global::SerializedDataType.Handshake; }
	public override void Serialize(BinaryWriter writeTo) 
	{ 
		base.Serialize(writeTo);
		setting.Serialize(writeTo);
	}
	
	public override string ToString()
	{
		return string.Format("[Handshake base={0}, setting={1}]", base.ToString(), setting);
	}
}
