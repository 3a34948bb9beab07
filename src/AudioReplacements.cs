/*
 * Maps audio clips to alternative clips configured in the inspector and publishes the most
 * recently awakened component through a static instance, so other code can swap a clip just before
 * playing it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioReplacements : MonoBehaviour
{
    [Serializable]
    public class Replacement
    {
        public AudioClip male;
        public AudioClip femaleEquivalent;
    }

    public static AudioReplacements instance;
    public Replacement[] replacements;

    private Dictionary<AudioClip, AudioClip> replacementsDict;

    void Awake()
    {
        instance = this;
        replacementsDict = new Dictionary<AudioClip, AudioClip>();
        for (int i = 0; i < replacements.Length; i++)
        {
            Replacement r = replacements[i];
            // Indexer assignment, so a clip listed twice keeps its later replacement instead of
            // throwing.
            replacementsDict[r.male] = r.femaleEquivalent;
        }
    }

    public AudioClip GetReplacement(AudioClip clip)
    {
        if (clip == null) return null;

        AudioClip replacement;
        if (replacementsDict.TryGetValue(clip, out replacement))
        {
            return replacement;
        }
        // Clips with no entry pass through unchanged.
        return clip;
    }

}
