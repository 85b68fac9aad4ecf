using System;

namespace MidiCS.Events
{
	/// <summary>A sequence number meta-event.</summary>
	public class SequenceNumber : MetaEvent
	{
		// Creates a new instance of the SequenceNumber class with the specified delta-time and sequence number.
		internal SequenceNumber(int deltaTime, ushort number)
		{
			this.DeltaTime = deltaTime;
			this.Number = number;
		}
		
		///<inheritdoc/>
		public int DeltaTime { get; set; }

		///<inheritdoc/>
		public EventType Type { get { return EventType.MetaEvent; } }

		///<inheritdoc/>
		public MetaEventType MetaType { get { return MetaEventType.SequenceNumber; } }

		/// <summary>Gets the sequence number.</summary>
		public ushort Number { get; set; }
	}
}
