/*
 * Picks a uniformly random element; the int Range excludes its max, so every index from 0 to
 * Count−1 can be picked, and an empty list has no valid index.
 */
using System.Collections.Generic;
using UnityEngine;

public static class UnityExtensions
{
	public static T Random<T>(this IList<T> list)
	{
		return list[UnityEngine.Random.Range(0, list.Count)];
	}
}
