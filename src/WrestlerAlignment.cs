/*
 * Serializable wrestler alignments, with None last at value 4.
 */
using System;

[Serializable]
public enum WrestlerAlignment {
    Heel,
    Face,
    Neutral,
    Baby,
    None
}
