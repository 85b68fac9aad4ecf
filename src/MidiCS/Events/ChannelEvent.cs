// MidiCS: channel (voice) events; a note-on with velocity 0 is read as a note-off (Command 0x80).
namespace MidiCS.Events
{
    public class ChannelEvent : MidiEvent
    {
        internal ChannelEvent(int deltaTime, int command, int channel, int data1, int data2)
        {
            this.DeltaTime = deltaTime;
            this.Command = command;
            this.Channel = channel;
            this.Data1 = data1;
            this.Data2 = data2;
        }

        public int DeltaTime { get; set; }

        public EventType Type { get { return EventType.ChannelEvent; } }

        // High nibble of the status byte: 0x80 note-off, 0x90 note-on, 0xB0 control change...
        public int Command { get; private set; }

        public int Channel { get; private set; }

        public int Data1 { get; private set; }

        public int Data2 { get; private set; }

        // Seconds from the start of the song, after the tempo map.
        public double AtTime { get; internal set; }
    }

    public class NoteOnEvent : ChannelEvent
    {
        internal NoteOnEvent(int deltaTime, int channel, int key, int velocity) : base(deltaTime, 0x90, channel, key, velocity)
        {
        }

        public int Key { get { return this.Data1; } }
    }
}
