/*
 * Adds a ForEach extension that calls action on each item, in enumeration order.
 */
using System.Collections.Generic;
using System;
public static class WinStoreExtensions
{
	public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
	{
		foreach (T item in enumeration)
		{
			action(item);
		}
	}
}
