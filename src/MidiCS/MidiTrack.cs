// MidiCS: one track of a MIDI file.
using System.Collections.Generic;
using MidiCS.Events;

namespace MidiCS
{
    public class MidiTrack
    {
        internal MidiTrack()
        {
            this.Messages = new List<MidiEvent>();
        }

        // The track's events in file order.
        public List<MidiEvent> Messages { get; private set; }

        // Seconds of one grid step (a sixteenth note) at the tempo in force at tick 0, the
        // secondsPerGrid of MidiUtils.ticksToSeconds with grid 4.
        public double StepTime { get; internal set; }
    }
}
