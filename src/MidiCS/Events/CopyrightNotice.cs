using System;

namespace MidiCS.Events
{
	/// <summary>A copyright notice meta-event.</summary>
	public class CopyrightNotice : MetaTextEvent
	{
		// Creates a new instance of the CopyrightNotice class with the specified delta-time and copyright text.
		internal CopyrightNotice(int deltaTime, string text)
        {
            this.DeltaTime = deltaTime;
            this.Text = text;
        }

		///<inheritdoc/>
		public int DeltaTime { get; set; }

		///<inheritdoc/>
		public EventType Type { get { return EventType.MetaEvent; } }

		///<summary>Gets the copyright text.</summary>
		public string Text { get; set; }

        ///<inheritdoc/>
		public MetaEventType MetaType { get { return MetaEventType.CopyrightNotice; } }
	}
}
