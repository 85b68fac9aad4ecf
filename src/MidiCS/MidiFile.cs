// MidiCS: reads a Standard MIDI File (formats 0, 1 and 2) into tracks of events timed in seconds.
using System;
using System.Collections.Generic;
using System.Text;
using MidiCS.Events;

namespace MidiCS
{
    /// <summary>
    /// Made only through FromBytes: Read parses the header, then each MTrk chunk, then times the
    /// channel events with the tempo map.
    /// </summary>
    public class MidiFile
    {
        public List<MidiTrack> Tracks { get; private set; }

        // Time of the last event of any track (usually its end-of-track), in seconds.
        public double Duration { get; private set; }

        /// <summary>
        /// One tempo segment: it starts at Tick, when Seconds have passed, and each tick after adds
        /// PerTick seconds until the next segment.
        /// </summary>
        private class Tempo
        {
            public long Tick;
            public double Seconds;
            public double PerTick;
            public int Uspq;
        }

        private readonly byte[] data;
        /// <summary>
        /// Read cursor into data, shared by every reading helper and moved past what each reads.
        /// </summary>
        private int pos;
        private int ticksPerQn;
        /// <summary>
        /// Zero unless the header uses SMPTE timing; when above zero, PerTick ignores tempo.
        /// </summary>
        private double smpteTicksPerSecond;
        /// <summary>
        /// ticks[i][j] is the absolute tick of Tracks[i].Messages[j], kept parallel to the messages
        /// for the timing pass.
        /// </summary>
        private readonly List<List<long>> ticks = new List<List<long>>();

        private MidiFile(byte[] data)
        {
            this.data = data;
            this.Tracks = new List<MidiTrack>();
        }

        // Null for bytes that are not a complete MIDI file; never throws, as it runs on a worker thread.
        public static MidiFile FromBytes(byte[] bytes)
        {
            try
            {
                var file = new MidiFile(bytes);
                return file.Read() ? file : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private bool Read()
        {
            // 14 bytes is the chunk tag and length (8) plus the 6 header fields read next.
            if (data == null || data.Length < 14 || Tag(0) != "MThd")
            {
                return false;
            }
            // Big-endian fields; headerLength may exceed 6, and the tracks start after it.
            int headerLength = Int(4, 4), format = Int(8, 2), count = Int(10, 2), division = Int(12, 2);
            if (headerLength < 6 || headerLength > data.Length - 8 || format > 2)
            {
                return false;
            }
            if ((division & 0x8000) != 0)
            {
                // SMPTE timing: frames per second (stored negated) times ticks per frame.
                int fps = 256 - (division >> 8), ticksPerFrame = division & 0xFF;
                // E.g. division 0xE728: 256 − 0xE7 = 25 fps, 0x28 = 40 ticks per frame, so 1000
                // ticks per second; 29 is taken as 29.97.
                smpteTicksPerSecond = (fps == 29 ? 29.97 : fps) * ticksPerFrame;
                if (ticksPerFrame == 0)
                {
                    return false;
                }
            }
            else if ((ticksPerQn = division) == 0)
            {
                return false;
            }

            // Chunks other than MTrk are skipped; a chunk running past the end means a cut file.
            pos = 8 + headerLength;
            // Reading stops once the header's count of tracks is read, so trailing bytes are
            // ignored; fewer MTrk chunks than counted make the file fail.
            while (Tracks.Count < count)
            {
                if (data.Length - pos < 8)
                {
                    return false;
                }
                string tag = Tag(pos);
                int length = Int(pos + 4, 4);
                pos += 8;
                if (length < 0 || length > data.Length - pos)
                {
                    return false;
                }
                int end = pos + length;
                if (tag == "MTrk")
                {
                    ReadTrack(end);
                }
                // Jumping to the chunk end skips whatever follows an early end-of-track.
                pos = end;
            }

            // The tempo map of track 0 applies to all tracks, except in format 2 where each track has its own.
            List<Tempo> map = null;
            for (int i = 0; i < Tracks.Count; i++)
            {
                if (map == null || format == 2)
                {
                    map = TempoMap(i);
                }
                int k = 0;
                var track = Tracks[i];
                // Steps k to the segment in force at tick 0, so a set-tempo at tick 0 sets
                // StepTime; the default 500000 gives 0.125 s.
                Seconds(map, ref k, 0);
                track.StepTime = map[k].Uspq / 4e6;
                double time = 0;
                for (int j = 0; j < track.Messages.Count; j++)
                {
                    // Time advances through all events but only channel events store it, so
                    // Duration ends at the last event of any kind.
                    time = Seconds(map, ref k, ticks[i][j]);
                    var channelEvent = track.Messages[j] as ChannelEvent;
                    if (channelEvent != null)
                    {
                        channelEvent.AtTime = time;
                    }
                }
                Duration = Math.Max(Duration, time);
            }
            return true;
        }

        private void ReadTrack(int end)
        {
            var track = new MidiTrack();
            var trackTicks = new List<long>();
            long tick = 0;
            int running = 0;
            while (pos < end)
            {
                int delta = Var(end);
                // tick is the running sum of deltas, the event's absolute tick in its track.
                tick += delta;
                int status = Byte(end);
                MidiEvent midiEvent;
                if (status == 0xFF)
                {
                    int type = Byte(end);
                    // Meta layout: type byte, variable-length size, then that many body bytes.
                    midiEvent = Meta(delta, type, Bytes(Var(end), end));
                }
                else if (status == 0xF0 || status == 0xF7)
                {
                    midiEvent = new SysExEvent(delta, Bytes(Var(end), end));
                }
                else
                {
                    // Running status: a data byte repeats the last channel status. It is kept across
                    // meta and sysex events, so sloppy files that rely on that still read.
                    if (status < 0x80)
                    {
                        if (running == 0)
                        {
                            throw new FormatException();
                        }
                        // Step back so the data byte is read again as data1.
                        pos--;
                        status = running;
                    }
                    else if (status >= 0xF0)
                    {
                        throw new FormatException();
                    }
                    running = status;
                    int command = status & 0xF0, data1 = DataByte(end);
                    // Program change (0xC0) and channel pressure (0xD0) carry one data byte.
                    int data2 = (command == 0xC0 || command == 0xD0) ? 0 : DataByte(end);
                    if (command == 0x90 && data2 > 0)
                    {
                        midiEvent = new NoteOnEvent(delta, status & 0x0F, data1, data2);
                    }
                    else
                    {
                        // A note-on with velocity 0 becomes command 0x80, keeping key and channel.
                        midiEvent = new ChannelEvent(delta, command == 0x90 ? 0x80 : command, status & 0x0F, data1, data2);
                    }
                }
                track.Messages.Add(midiEvent);
                trackTicks.Add(tick);
                var meta = midiEvent as MetaEvent;
                if (meta != null && meta.MetaType == MetaEventType.EndOfTrack)
                {
                    break;
                }
            }
            Tracks.Add(track);
            ticks.Add(trackTicks);
        }

        private static MidiEvent Meta(int delta, int type, byte[] body)
        {
            switch ((MetaEventType)type)
            {
                case MetaEventType.SequenceNumber:
                    // Big-endian; a body shorter than 2 bytes gives 0.
                    return new SequenceNumber(delta, body.Length < 2 ? (ushort)0 : (ushort)((body[0] << 8) | body[1]));
                case MetaEventType.TextEvent:
                    // All text bodies are decoded as UTF-8.
                    return new TextEvent(delta, Encoding.UTF8.GetString(body));
                case MetaEventType.CopyrightNotice:
                    return new CopyrightNotice(delta, Encoding.UTF8.GetString(body));
                case MetaEventType.TrackName:
                    return new TrackName(delta, Encoding.UTF8.GetString(body));
                case MetaEventType.InstrumentName:
                    return new InstrumentName(delta, Encoding.UTF8.GetString(body));
                default:
                    return new RawMetaEvent(delta, (MetaEventType)type, body);
            }
        }

        // Seconds = 60 / bpm * ticks / ticksPerQn per tempo segment, as MidiUtils.ticksToSeconds
        // (bpm = 60e6 / microseconds per quarter note, 500000 until the first set-tempo).
        private List<Tempo> TempoMap(int track)
        {
            // Before any set-tempo, 500000 microseconds per quarter note (120 bpm) holds from tick
            // 0; set-tempo bodies shorter than 3 bytes are ignored.
            var map = new List<Tempo> { new Tempo { Uspq = 500000, PerTick = PerTick(500000) } };
            var messages = Tracks[track].Messages;
            for (int i = 0; i < messages.Count; i++)
            {
                var meta = messages[i] as RawMetaEvent;
                if (meta != null && meta.MetaType == MetaEventType.SetTempo && meta.Data.Length >= 3)
                {
                    var last = map[map.Count - 1];
                    long tick = ticks[track][i];
                    int uspq = (meta.Data[0] << 16) | (meta.Data[1] << 8) | meta.Data[2];
                    // Each segment's start time builds on the last: with 480 ticks per quarter at
                    // the default tempo, a set-tempo at tick 960 starts at 1.0 s.
                    map.Add(new Tempo { Tick = tick, Seconds = last.Seconds + (tick - last.Tick) * last.PerTick, Uspq = uspq, PerTick = PerTick(uspq) });
                }
            }
            return map;
        }

        private double PerTick(int uspq)
        {
            // E.g. 500000 and 480 ticks per quarter give 0.5 / 480 ≈ 0.00104 s per tick.
            return smpteTicksPerSecond > 0 ? 1 / smpteTicksPerSecond : uspq / 1e6 / ticksPerQn;
        }

        // Ticks of one track only grow, so the segment index k only moves forward.
        private static double Seconds(List<Tempo> map, ref int k, long tick)
        {
            // A segment starting exactly at tick applies to it, so a tempo change takes effect at
            // its own tick.
            while (k + 1 < map.Count && map[k + 1].Tick <= tick)
            {
                k++;
            }
            return map[k].Seconds + (tick - map[k].Tick) * map[k].PerTick;
        }

        private string Tag(int at)
        {
            return Encoding.ASCII.GetString(data, at, 4);
        }

        private int Int(int at, int size)
        {
            int value = 0;
            for (int i = 0; i < size; i++)
            {
                // Big-endian; a 4-byte value with its top bit set turns negative, which Read
                // rejects as a chunk length.
                value = (value << 8) | data[at + i];
            }
            return value;
        }

        private int Byte(int end)
        {
            // Reading past the chunk end throws FormatException, which FromBytes turns into null.
            if (pos >= end)
            {
                throw new FormatException();
            }
            return data[pos++];
        }

        private int DataByte(int end)
        {
            int value = Byte(end);
            if (value >= 0x80)
            {
                throw new FormatException();
            }
            return value;
        }

        // Variable-length quantity: 7 bits a byte, high bit set on all but the last, at most 4 bytes.
        private int Var(int end)
        {
            int value = 0;
            for (int i = 0; i < 4; i++)
            {
                int b = Byte(end);
                // E.g. 0x81 0x00 gives 128; the largest value fits 28 bits, and a fifth byte
                // throws.
                value = (value << 7) | (b & 0x7F);
                if (b < 0x80)
                {
                    return value;
                }
            }
            throw new FormatException();
        }

        private byte[] Bytes(int length, int end)
        {
            if (length > end - pos)
            {
                throw new FormatException();
            }
            var result = new byte[length];
            // Copied out, so each event's Data is its own array, apart from the file buffer.
            Array.Copy(data, pos, result, 0, length);
            pos += length;
            return result;
        }
    }
}
