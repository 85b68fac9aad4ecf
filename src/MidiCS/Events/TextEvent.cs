using System;

namespace MidiCS.Events
{
	/// <summary>A text-based meta-event.</summary>
	public class TextEvent : MetaTextEvent
	{
		// Creates a new instance of the TextEvent class with the specified delta-time and text.
		internal TextEvent(int deltaTime, string text)
        {
            this.DeltaTime = deltaTime;
            this.Text = text;
        }

		///<inheritdoc/>
		public int DeltaTime { get; set; }

		///<inheritdoc/>
		public EventType Type { get { return EventType.MetaEvent; } }

		///<summary>Gets the text.</summary>
		public string Text { get; set; }

        ///<inheritdoc/>
		public MetaEventType MetaType { get { return MetaEventType.TextEvent; } }
	}
}
