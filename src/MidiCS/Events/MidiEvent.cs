// MidiCS: the event interfaces and kinds that every event of a track implements.
namespace MidiCS.Events
{
    public enum EventType
    {
        ChannelEvent,
        SysExEvent,
        MetaEvent
    }

    // Values are the meta type bytes of the file; types not named here keep their byte value.
    public enum MetaEventType
    {
        SequenceNumber = 0x00,
        TextEvent = 0x01,
        CopyrightNotice = 0x02,
        TrackName = 0x03,
        InstrumentName = 0x04,
        EndOfTrack = 0x2F,
        SetTempo = 0x51
    }

    public interface MidiEvent
    {
        // Ticks since the previous event of the same track.
        int DeltaTime { get; }
        EventType Type { get; }
    }

    public interface MetaEvent : MidiEvent
    {
        MetaEventType MetaType { get; }
    }

    public interface MetaTextEvent : MetaEvent
    {
        string Text { get; }
    }
}
