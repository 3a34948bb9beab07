using UnityEngine;

internal static class ParticleUtils
{
	//Starts playing all particles in given object. Start from the root.
	internal static void PlayAllParticles(Transform x)
	{
		foreach(Transform child in x)
		{
			PlayAllParticles(child);
		}

		if(x.GetComponent<ParticleSystem>() != null)
		{
			x.GetComponent<ParticleSystem>().Play();
		}
	}

	//Stops playing all particles in given object. Start from the root.
	internal static void StopAllParticles(Transform x)
	{
		foreach(Transform child in x)
		{
			StopAllParticles(child);
		}

		if(x.GetComponent<ParticleSystem>() != null)
		{
			x.GetComponent<ParticleSystem>().Stop();
		}
	}

	//Find the longest particle duration in the given tree. Start from the root.
	internal static float FindLongestDuration(Transform x)
	{
    float maxDur = 0;
    
		if(null != x.GetComponent<ParticleSystem>())
      maxDur = x.GetComponent<ParticleSystem>().duration;
		
    foreach(Transform child in x)
		{
			maxDur = Mathf.Max(maxDur, FindLongestDuration(child));
		}
    
    return maxDur;
	}
}
