using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

/// <summary>
/// Short forms of common HOTween set-ups.
/// </summary>
public static class HOTweenUtils
{
	/// <summary>
	/// A new, paused sequence; onComplete (may be null) runs when it ends.
	/// </summary>
	public static Holoville.HOTween.Sequence Sequence(TweenDelegate.TweenCallback onComplete)
	{
		return new Holoville.HOTween.Sequence(new SequenceParms().OnComplete(onComplete));
	}

	/// <summary>
	/// Appends the tween to the sequence and returns the sequence, so calls chain.
	/// </summary>
	public static Holoville.HOTween.Sequence ChainAppend(Holoville.HOTween.Sequence sequence, Tweener tweener)
	{
		sequence.Append(tweener);
		return sequence;
	}

	/// <summary>
	/// Moves the transform to position over duration seconds.
	/// </summary>
	public static Tweener TweenTo(Transform transform, Vector3 position, float duration, TweenDelegate.TweenCallback onComplete)
	{
		return HOTween.To(transform, duration, new TweenParms().Prop("position", position).OnComplete(onComplete));
	}
}
