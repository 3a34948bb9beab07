using System;

/// <summary>
/// Marks a bool field that the inspector shows as a button playing this sequence.
/// </summary>
public class AudioSequencePlayerAttribute : Attribute
{
}
