using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Replay serialisation of vectors and arrays. An array is its length, then for each element a
/// flag saying whether it is there (tag-team slots may be empty) and the element itself.
/// </summary>
public static class BinaryReaderWriterExtensions
{
	public static Vector2 ReadVector2(this BinaryReader reader)
	{
		float x = reader.ReadSingle();
		float y = reader.ReadSingle();
		return new Vector2(x, y);
	}

	public static void Write(this BinaryWriter writer, Vector2 value)
	{
		writer.Write(value.x);
		writer.Write(value.y);
	}

	public static T[] ReadArray<T>(this BinaryReader reader, Func<T> readElement)
	{
		T[] array = new T[reader.ReadInt32()];
		for (int i = 0; i < array.Length; i++)
		{
			if (reader.ReadBoolean())
			{
				array[i] = readElement();
			}
		}
		return array;
	}

	public static void WriteArray<T>(this BinaryWriter writer, T[] array, Action<T> writeElement)
	{
		writer.Write(array.Length);
		foreach (T element in array)
		{
			writer.Write(element != null);
			if (element != null)
			{
				writeElement(element);
			}
		}
	}
}
