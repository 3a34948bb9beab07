/*
 * Recording state for one turn: a frame counter advanced by NextFrame, the turn being recorded,
 * and the id registry that events use to refer to objects.
 */
using UnityEngine;

public class RecordingContext 
{
	public short frame {get; private set;}
	public RecordedTurn recordedTurn;
	public AddressableObjectRegistry registry;

	public RecordingContext()
	{
		frame = 0;
		this.recordedTurn = new RecordedTurn();
		this.registry = new AddressableObjectRegistry();
	}

	public void NextFrame()
	{
		frame++;
	}
}
