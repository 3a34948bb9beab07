/*
 * Holds the ordered events recorded during one turn and moves them to and from a byte stream.
 * WriteToStream serializes events from a start index and returns the total count, which a caller
 * can pass back as the next start index to send only new events. AppendFromStream reads a short
 * type tag before each record, builds the matching event through SerializedData.Make and appends
 * it. The turn counts as complete once an EndMoveEventData is appended.
 */
using System.IO;
using System.Collections.Generic;

public class RecordedTurn 
{
	public List<EventData> events;
	
	public RecordedTurn()
	{
		this.events = new List<EventData>();
	}

	public int WriteToStream(Stream stream, int startIndex = 0)
	{
		BinaryWriter writer = new BinaryWriter(stream);
		for (int i = startIndex; i < events.Count; i++)
		{
			EventData data = events[i];
			data.Serialize(writer);
		}
		return events.Count;
	}

	public bool IsComplete { get; private set; }

	public void AppendFromStream(Stream stream)
	{
		BinaryReader reader = new BinaryReader(stream);
		// Reads until the end of the stream, so the stream must end on a whole record.
		while (reader.PeekChar() != -1)
		{
			short dataType = reader.ReadInt16();
			SerializedDataType type = (SerializedDataType)dataType;
			EventData data = MakeEvent(type, reader);
			// A record that Make turns into null is dropped.
			if (data != null)
			{
				AppendEvent(data);
			}
		}
	}

	public EventData MakeEvent(SerializedDataType dataType, BinaryReader reader) 
	{
		return (EventData) SerializedData.Make(dataType, reader);	
	}

	public void AppendEvent(EventData data)
	{
		events.Add(data);
		if(data is EndMoveEventData)
			IsComplete = true;
	}
	
	public abstract class EventData : SerializedData 
	{
		public short frame;
		public abstract void Replay(ReplayContext context);
		
		/// <summary>
		/// Stamps the event with the recorder's current frame.
		/// </summary>
		protected EventData(RecordingContext context) 
		{ 
			this.frame = context.frame;
		}
		
		public EventData(BinaryReader reader) : base(reader) 
		{
			// Reads the frame right after the base data, the same order Serialize writes it.
			this.frame = reader.ReadInt16();
		}
		
		public override void Serialize(BinaryWriter writeTo) 
		{ 
			base.Serialize(writeTo); 
			writeTo.Write(frame);
		}
		
		public override string ToString()
		{
			return string.Format ("[EventData: frame={0}, base={1}]", frame, base.ToString());
		}
	}

	public override string ToString()
	{
		return string.Format ("[RecordedTurn: events={0}]", events.JoinStrings(",\n"));
	}

	/// <summary>
	/// Indexes events.Count - 1, so an empty list throws.
	/// </summary>
	public EventData LastEvent { get { return events[events.Count-1]; } }
}
