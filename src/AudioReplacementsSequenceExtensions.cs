/*
 * Plays a sequence for a wrestler, passing a clip-substitution callback backed by
 * AudioReplacements unless the wrestler's gender is "M" or no replacements instance exists.
 */
using UnityEngine;

public static class AudioReplacementsSequenceExtensions {
    public static void Play(this AudioSequence seq, Wrestler w, Mixer mixer = null) {
        AudioReplacements replacements = AudioReplacements.instance;

        if (w.def.infoGender == "M" || replacements == null) {
            seq.Play(null, mixer);
        }
        else {
            seq.Play(delegate(AudioClip clip) {
                return replacements.GetReplacement(clip);
            }, mixer);
        }
    }
}
