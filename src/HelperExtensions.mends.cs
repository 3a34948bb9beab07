using UnityEngine;

/// <summary>
/// Extension forms of static helpers that callers use as extensions (prefab.CacheForPrefab(3),
/// time.daysSince()); ParticleCache and TimeHelper are not static classes, so they cannot hold them.
/// </summary>
public static class HelperExtensions
{
	public static ParticleCache CacheForPrefab(this GameObject prefab, int maxCount)
	{
		return ParticleCache.CacheForPrefab(prefab, maxCount);
	}

	public static float daysSince(this long time)
	{
		return Brameren.TimeHelper.daysSince(time);
	}
}
