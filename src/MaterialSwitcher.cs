/*
 * Each time the component is enabled, gives the particle system's renderer a random material from
 * materials.
 */
using UnityEngine;

public class MaterialSwitcher : MonoBehaviour
{
	public Material[] materials;
	
	private void OnEnable()
	{
		base.GetComponent<ParticleSystem>().GetComponent<Renderer>().material = ArrayEx.RandomElement<Material>(materials);
	}

	private void Update()
	{
	}
}
