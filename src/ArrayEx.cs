using System;
using System.Collections.Generic;

/// <summary>
/// Array and list helpers, called both as ArrayEx.X(array, ...) and as extensions.
/// </summary>
public static class ArrayEx
{
	public static T RandomElement<T>(this IList<T> list)
	{
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	public static void Each<T>(this IEnumerable<T> items, Action<T> action)
	{
		foreach (T item in items)
		{
			action(item);
		}
	}

	public static TOut[] Map<T, TOut>(this T[] array, Func<T, TOut> selector)
	{
		TOut[] result = new TOut[array.Length];
		for (int i = 0; i < array.Length; i++)
		{
			result[i] = selector(array[i]);
		}
		return result;
	}

	/// <summary>
	/// The first element that passes, or default when none does.
	/// </summary>
	public static T Find<T>(this T[] array, Func<T, bool> predicate)
	{
		foreach (T item in array)
		{
			if (predicate(item))
			{
				return item;
			}
		}
		return default(T);
	}

	public static string JoinStrings<T>(this IEnumerable<T> items, string separator)
	{
		return string.Join(separator, items);
	}

	public static int Sum<T>(T[] array, Func<T, int> selector)
	{
		int sum = 0;
		foreach (T item in array)
		{
			sum += selector(item);
		}
		return sum;
	}

	/// <summary>
	/// A new array one longer, with item at the end.
	/// </summary>
	public static T[] Add<T>(T[] array, T item)
	{
		T[] result = new T[array.Length + 1];
		Array.Copy(array, result, array.Length);
		result[array.Length] = item;
		return result;
	}
}
