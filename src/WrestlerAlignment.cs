using System;

[Serializable]
public enum WrestlerAlignment {
    Heel,
    Face,
    Neutral
}
