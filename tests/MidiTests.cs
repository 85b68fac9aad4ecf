using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MidiCS;
using MidiCS.Events;
using Xunit;

public class MidiTests
{
    // Tempo track: sequence number, one text meta of each kind, 120 bpm, 240 bpm from tick 960, end at 1920.
    static readonly object[] TempoTrack = { 0, 0xFF, 0, 2, 0, 7, 0, 0xFF, 1, 5, "Intro", 0, 0xFF, 2, 4, "Me 1", 0, 0xFF, 3, 5, "Tempo",
        0, 0xFF, 4, 5, "Piano", 0, 0xFF, 0x51, 3, 0x07, 0xA1, 0x20, 0x87, 0x40, 0xFF, 0x51, 3, 0x03, 0xD0, 0x90, 0x87, 0x40, 0xFF, 0x2F, 0 };

    // Notes at ticks 0, 480, 960, 1440 (two at once) and 1500 (too close), with running status and velocity-0 note-offs.
    static readonly object[] NoteTrack = { 0, 0x90, 60, 100, 0x83, 0x60, 60, 0, 0, 62, 100, 0x83, 0x60, 0x80, 62, 0, 0, 0x90, 64, 100,
        0x83, 0x60, 70, 100, 0, 76, 100, 0x3C, 77, 100, 0x83, 0x24, 64, 0, 0, 0xFF, 0x2F, 0 };

    static byte[] Smf(params object[][] tracks)
    {
        var b = new List<byte>(Encoding.ASCII.GetBytes("MThd")) { 0, 0, 0, 6, 0, 1, 0, (byte)tracks.Length, 0x01, 0xE0 };
        foreach (var t in tracks)
        {
            var body = t.SelectMany(x => x is string s ? Encoding.ASCII.GetBytes(s) : new[] { Convert.ToByte(x) }).ToArray();
            b.AddRange(Encoding.ASCII.GetBytes("MTrk"));
            b.AddRange(BitConverter.GetBytes(body.Length).Reverse());
            b.AddRange(body);
        }
        return b.ToArray();
    }

    // Keys, times over the tempo change, note-offs, meta texts and duration; non-MIDI bytes give null.
    [Fact]
    public void ReadsTwoTrackFile()
    {
        var bytes = Smf(TempoTrack, NoteTrack);
        var midi = MidiFile.FromBytes(bytes);
        Assert.Equal(2, midi.Tracks.Count);
        var notes = midi.Tracks[1].Messages.OfType<NoteOnEvent>().ToList();
        Assert.Equal(new[] { 60, 62, 64, 70, 76, 77 }, notes.Select(n => n.Key));
        Assert.Equal(new[] { 0, 0.5, 1, 1.25, 1.25, 1.28125 }, notes.Select(n => Math.Round(n.AtTime, 6)));
        Assert.Equal(3, midi.Tracks[1].Messages.OfType<ChannelEvent>().Count(e => e.Command == 0x80));
        Assert.Equal(7, midi.Tracks[0].Messages.OfType<SequenceNumber>().Single().Number);
        Assert.Equal("TextEvent:Intro CopyrightNotice:Me 1 TrackName:Tempo InstrumentName:Piano",
            string.Join(" ", midi.Tracks[0].Messages.OfType<MetaTextEvent>().Select(t => t.MetaType + ":" + t.Text)));
        Assert.Equal(1.5, midi.Duration, 6);
        Assert.Null(MidiFile.FromBytes(Encoding.ASCII.GetBytes("RIFF not a midi file")));
        Assert.Null(MidiFile.FromBytes(bytes.Take(bytes.Length - 5).ToArray()));
    }

    // One step per kept note time (grouped, too-close dropped), an end 2 s after the last, START dropped, no trailing NORMAL.
    [Fact]
    public void StepsFollowTheNotes()
    {
        GameUIManager.curStage = new Stage();
        GameUIManager.curTrack = new Track();
        var steps = MidiUtils.midiToStepsCode(MidiFile.FromBytes(Smf(TempoTrack, NoteTrack)).Tracks[1], 0.135f, 1);
        Assert.Equal(new[] { 0.5, 0.5, 1, 1, 1.25, 1.25, 3.25, 3.25 }, steps.Select(s => Math.Round(s.atTime, 4)));
        Assert.All(steps.Select((s, i) => i % 2 == 0 ? s.mapType == MapType.NORMAL : s.mapType >= MapType.UP), Assert.True);
    }

    // A song without notes rolls the card back with ERROR#9 as soon as it is read, not at the time-out, the
    // gameplay HUD hidden, and the game plays on.
    [Fact]
    public void SongWithoutNotesRollsBack()
    {
        GameHarness.Start();
        AssetBundlesHelper.instance.timeOut = 1000;
        var midis = UIManager.instance.allMidis;
        Assert.True(GameHarness.RunUntil(() => midis.ContainsKey("track0"), 5));
        var song = midis["track0"];
        midis["track0"] = Smf(TempoTrack);
        GameHarness.Tap("Stage");
        Assert.True(GameHarness.RunUntil(() => GameHarness.Text("Status") == "Unable to load game...", 15), GameHarness.Screen());
        Assert.Contains("ERROR#9", GameHarness.Text("Toast Text"));
        Assert.Null(GameHarness.Find("Pause", 0, false));
        midis["track0"] = song;
        GameHarness.PlayFirstStage();
    }
}
