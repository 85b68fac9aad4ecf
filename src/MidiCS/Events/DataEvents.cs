// MidiCS: sysex events and the meta events without a class of their own (tempo, end of track...).
namespace MidiCS.Events
{
    /// <summary>
    /// Keeps only the body; the status byte (0xF0 or 0xF7) is not stored, so the two kinds read
    /// alike.
    /// </summary>
    public class SysExEvent : MidiEvent
    {
        internal SysExEvent(int deltaTime, byte[] data)
        {
            this.DeltaTime = deltaTime;
            this.Data = data;
        }

        public int DeltaTime { get; set; }

        public EventType Type { get { return EventType.SysExEvent; } }

        public byte[] Data { get; private set; }
    }

    /// <summary>
    /// What MidiFile.Meta builds for set-tempo, end-of-track and every type without its own class;
    /// MetaType may hold a byte that no enum member names.
    /// </summary>
    public class RawMetaEvent : MetaEvent
    {
        internal RawMetaEvent(int deltaTime, MetaEventType metaType, byte[] data)
        {
            this.DeltaTime = deltaTime;
            this.MetaType = metaType;
            this.Data = data;
        }

        public int DeltaTime { get; set; }

        public EventType Type { get { return EventType.MetaEvent; } }

        public MetaEventType MetaType { get; private set; }

        public byte[] Data { get; private set; }
    }
}
