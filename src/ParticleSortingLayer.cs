/*
 * On Start, puts this object's particle renderer on the foreground sorting layer at order 2.
 */
using UnityEngine;


public class ParticleSortingLayer : MonoBehaviour
{
  private void Start()
  {
    this.GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = "foreground";
    this.GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = 2;
  }
}
