/*
 * Holds one simulation configuration; ids and levels are parallel arrays, and match and bout ids
 * are zero-based.
 */
using UnityEngine;

public class SimulationSettings : ScriptableObject
{
  public int[] wrestlerLevels;
  public int numTrials = 3;
  public int maxContinues = 2;
  public int startMatchId;
  public int startBoutId;
  public int endMatchId;
  public int endBoutId = 2;
  public bool reportAbilitiesDamage;
  public string[] wrestlerIds;
  public string scenario;

}
