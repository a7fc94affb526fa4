/*
 * Returns a copy of a material tinted with a colour, making at most one copy for each source
 * material and colour pair and reusing it afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MaterialManager
{
	static Dictionary<CacheEntry, Material>	_materialCache = new Dictionary<CacheEntry, Material>();

	public static Material GetMaterialWithColour(Material sourceMaterial, Color32 color)
	{
		Material material;
		// The struct key uses default field-by-field equality, so the same material reference and
		// colour find the same copy.
		var cacheEntry = new CacheEntry { sourceMaterial = sourceMaterial, color = color };
		if (!_materialCache.TryGetValue(cacheEntry, out material))
		{
			material = Object.Instantiate(sourceMaterial);
			material.color = color;
			_materialCache.Add(cacheEntry, material);
		}
		return material;
	}

	struct CacheEntry
	{
		public Material	sourceMaterial;
		public Color32	color;
	}
}
