/*
 * Groups simulation settings presets into a series, with a flag and a start index.
 */
using UnityEngine;

public class SimulationSeries : ScriptableObject 
{
  public SimulationSettings[] presets;
  public bool       active;
  public int        startPoint;
}
