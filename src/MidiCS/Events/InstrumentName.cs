using System;

namespace MidiCS.Events
{
	/// <summary>An instrument name meta-event.</summary>
	public class InstrumentName : MetaTextEvent
	{
		// Creates a new instance of the InstrumentName class with the specified delta-time and instrument name.
		internal InstrumentName(int deltaTime, string name)
        {
            this.DeltaTime = deltaTime;
            this.Text = name;
        }

		///<inheritdoc/>
		public int DeltaTime { get; set; }

		///<inheritdoc/>
		public EventType Type { get { return EventType.MetaEvent; } }

		///<summary>Gets the instrument name.</summary>
		public string Text { get; set; }

        ///<inheritdoc/>
		public MetaEventType MetaType { get { return MetaEventType.InstrumentName; } }
	}
}
