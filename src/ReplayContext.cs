/*
 * Plays back a recorded turn frame by frame. Events are read from the stream at construction, and
 * more can be appended later. Replay runs, in order, every unplayed event whose frame is at or
 * before the requested frame, and curIdx marks how far playback has got.
 */
using UnityEngine;
using System.IO;

public class ReplayContext 
{
	const int FRAMES_NEEDED_TO_CONTINUE = 15;
	
	public short frame {get; private set;}
	public RecordedTurn recordedTurn;
	public AddressableObjectRegistry registry;
	public int curIdx;
	public bool moveComplete;
	public Vector2 flingVector;
	public ReplayController controller;
	
	public ReplayContext(ReplayController controller, Stream data)
	{
		this.controller = controller;
		recordedTurn = new RecordedTurn();
		registry = new AddressableObjectRegistry();
		recordedTurn.AppendFromStream(data);
	}

	public void Replay(short toFrame)
	{
		while (curIdx < recordedTurn.events.Count &&
		       recordedTurn.events[curIdx].frame <= toFrame)
		{
			recordedTurn.events[curIdx].Replay(this);
			curIdx++;
		}
	}

	public bool HaveMoreData { get { return curIdx < recordedTurn.events.Count; } }
	
	public void ReplayNextFrame()
	{
		// Post-increment: plays up to the current frame, then advances.
		Replay(frame++);
	}
	
	public bool IsMoveComplete()
	{
		return moveComplete;
	}

	public void AppendData(Stream data)
	{
		recordedTurn.AppendFromStream(data);
	}

	/// <summary>
	/// Playback may continue once the last received event is more than 15 frames past the current
	/// one, or the turn has ended. At frame 10, for example, an event at frame 26 is needed.
	/// LastEvent throws if no events have arrived.
	/// </summary>
	public bool HaveEnoughDataToContinue { get { return recordedTurn.LastEvent.frame > frame + FRAMES_NEEDED_TO_CONTINUE || recordedTurn.IsComplete; } }
}
