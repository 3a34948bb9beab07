/*
 * A serialized message with no fields beyond the base SerializedData ones. Reading and writing go
 * entirely to the base class, tagged with the Goodbye data type.
 */
using UnityEngine;
using System.IO;

public class Goodbye : SerializedData 
{
	public Goodbye() {}
	public Goodbye(BinaryReader readFrom) : base(readFrom) {}
	public override SerializedDataType DataType { get { return GetSerializedDataType(); }}
	public static SerializedDataType GetSerializedDataType() { return global::SerializedDataType.Goodbye; }
	public override void Serialize(BinaryWriter writeTo) { base.Serialize(writeTo); }
	public override string ToString()
	{
		return string.Format("[Goodbye base={0}]", base.ToString());
	}
}
