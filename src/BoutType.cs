/*
 * Classifies bouts; Training is 0 and so is the default value.
 */
using System;

[Serializable]
public enum BoutType {
    Training,
    Event,
    Boss,
    Ladder,
    Restricted,
    Tutorial,
    PvP
}
