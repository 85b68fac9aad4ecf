using System;

namespace MidiCS.Events
{
	/// <summary>A track name meta-event.</summary>
	public class TrackName : MetaTextEvent
	{
		// Creates a new instance of the TrackName class wtih the specified delta-time and name.
		internal TrackName(int deltaTime, string name)
        {
            this.DeltaTime = deltaTime;
            this.Text = name;
        }

		///<inheritdoc/>
		public int DeltaTime { get; set; }

		///<inheritdoc/>
		public EventType Type { get { return EventType.MetaEvent; } }

		///<summary>Gets the track name.</summary>
		public string Text { get; set; }

        ///<inheritdoc/>
		public MetaEventType MetaType { get { return MetaEventType.TrackName; } }
	}
}
