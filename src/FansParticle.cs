/*
 * Shows a fan count through two particle systems. The text system takes the material whose numFans
 * equals count, and the icon system takes the boosted material when multiplier is above 1.
 */
using System;
using UnityEngine;

public class FansParticle : MonoBehaviour
{
	public Material fansMaterial;
	
	public Material fansBoostedMaterial;
	
	public FansParticle.FanMaterial[] fanMaterials;
	
	public ParticleSystem textParticleSystem;
	
	public ParticleSystem iconParticleSystem;
	
	[Serializable]
	public struct FanMaterial
	{
		public int numFans;
		public Material material;
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void SetFanCount(int count, float multiplier)
	{
		for (int i = 0; i < fanMaterials.Length; i++)
		{
			// With no match the text material stays as it was; with several matches, the last one
			// wins.
			if (fanMaterials[i].numFans == count)
			{
				textParticleSystem.GetComponent<Renderer>().material = fanMaterials[i].material;
			}
		}
		iconParticleSystem.GetComponent<Renderer>().material = ((!(multiplier > 1f)) ? fansMaterial : fansBoostedMaterial);
	}
}
