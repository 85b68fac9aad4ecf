using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TrackEditorTests
{
    static PopupTrackEditor Editor => GameUIManager.instance.popupTrackEditor;

    // Read only once the game has reported its database call done: under Mono a read while the stand-in
    // writes the file on its own thread can make that write fail with a sharing violation.
    static string Database => File.ReadAllText(GameScenes.settings["databaseUrl"]);

    static string[] Cards => Object.FindObjectsOfType<StageView>().Select(v => v.titleText.text).ToArray();

    static bool Shows(string name) => GameHarness.Find(name, 0, false) != null;

    static bool Saved() => GameHarness.Text("Toast Text") == "Set game content completed";

    static void OpenNew(string id, bool published)
    {
        GameHarness.Start();
        ServicesTests.Login("staff@example.com");
        StageListView.instance.uiListView.GoToScreen(3);
        Assert.True(GameHarness.RunUntil(() => GameUIManager.curTrack.index == 9999, 3));
        GameHarness.Tap("Track Editor");
        Editor.trackIndex.text = "3";
        Editor.trackId.text = id;
        Editor.trackName.text = "Song " + id;
        Editor.trackUrlAudio.text = "http://127.0.0.1/" + id + ".ogg";
        Editor.trackUrlMidi.text = "http://127.0.0.1/" + id + ".mid";
        Editor.trackIsPublished.isOn = published;
    }

    static void Confirm(string title)
    {
        Assert.True(GameHarness.RunUntil(() => (GameHarness.Text("MesBox Title") ?? "").Contains(title), 3), title);
        GameHarness.Tap("OK");
    }

    [Fact] // Only staff open the editor; a built-in track is read-only
    public void OnlyStaffOpenItAndBuiltInTracksAreReadOnly()
    {
        GameHarness.Start();
        ServicesTests.Login("player@example.com");
        GameHarness.Tap("Track Editor");
        Assert.False(Shows("Popup Track Editor"));
        ServicesTests.Login("staff@example.com");
        GameHarness.Tap("Track Editor");
        Assert.Equal("track0", Editor.trackId.text);
        Assert.False(Editor.trackSave.interactable || Editor.trackDel.interactable || Editor.trackPreview.interactable || Editor.trackName.interactable);
        GameHarness.Tap("Track Save");
        Assert.False(Shows("Popup MesBox") || Shows("Toast Text"));
    }

    [Fact] // Each field check stops the save with its error toast
    public void FieldChecksShowTheirErrors()
    {
        OpenNew("n1", true);
        var cases = new (InputField field, string text, string error)[]
        {
            (Editor.trackIndex, "", "Index is required!"), (Editor.trackId, "", "Id is required!"), (Editor.trackName, "", "Name is required!"),
            (Editor.trackUrlAudio, "", "Url Audio is required!"), (Editor.trackUrlAudio, "offline content", "Url Audio is online content required"),
            (Editor.trackUrlMidi, "", "Url Midi is required!"), (Editor.trackUrlMidi, "offline content", "Url Midi is online content required "),
        };
        foreach (var c in cases)
        {
            var keep = c.field.text;
            c.field.text = c.text;
            GameHarness.Tap("Track Save");
            Assert.Equal(c.error, GameHarness.Text("Toast Text"));
            Assert.False(Shows("Popup MesBox"));
            c.field.text = keep;
        }
    }

    [Fact] // "3a" as the index stops the save with its error toast; a number then saves
    public void BadIndexStopsTheSaveWithItsError()
    {
        OpenNew("n5", true);
        Editor.trackIndex.text = "3a";
        GameHarness.Tap("Track Save");
        Assert.Equal("Index must be a number!", GameHarness.Text("Toast Text"));
        Assert.False(Shows("Popup MesBox"));
        Editor.trackIndex.text = "3";
        GameHarness.Tap("Track Save");
        Confirm("with status is publish");
    }

    [Fact] // A confirmed save writes the published track; "reload content list" shows its card
    public void SavePublishedTrackThenReloadShowsItsCard()
    {
        OpenNew("n2", true);
        GameHarness.Tap("Track Save");
        Confirm("with status is publish");
        Confirm("reload content list");
        Assert.Contains("\"n2\"", Database);
        Assert.True(GameHarness.RunUntil(() => Cards.Contains("Song n2") && Cards.Contains("get more..."), 3));
    }

    [Fact] // An unpublished track is saved; after a reload staff see its card, a game without staff does not
    public void UnpublishedTrackIsSeenByStaffOnly()
    {
        OpenNew("n3", false);
        GameHarness.Tap("Track Save");
        Confirm("with status is hide to test");
        Assert.True(GameHarness.RunUntil(Saved, 3));
        Assert.Contains("\"n3\"", Database);
        GameHarness.Tap("Close Editor");
        GameHarness.Tap("Reset Data");
        Confirm("RESET DATA");
        Assert.True(GameHarness.RunUntil(() => Cards.Contains("Song n3") && Cards.Contains("get more..."), 3));
        GameHarness.Start(false);
        Assert.DoesNotContain("Song n3", Cards);
    }

    [Fact] // Preview puts the track on the current card without saving; staff see the saved track once signed in; delete,
           // right after opening it, removes it and its card only after confirming
    public void PreviewThenDeleteAfterConfirming()
    {
        OpenNew("n4", false);
        GameHarness.Tap("Track Preview");
        Assert.Equal("Song n4", GameUIManager.curStageView.titleText.text);
        Assert.Equal("Now you can go back to preview content!", GameHarness.Text("Toast Text"));
        Assert.DoesNotContain("n4", Database);
        GameHarness.Tap("Track Save");
        Confirm("with status is hide to test");
        Assert.True(GameHarness.RunUntil(() => Saved() && !Shows("Popup MesBox"), 3));
        Assert.Contains("\"n4\"", Database);
        GameHarness.Start(false);
        ServicesTests.Login("staff@example.com");
        Assert.True(GameHarness.RunUntil(() => Cards.Contains("Song n4"), 3));
        StageListView.instance.uiListView.GoToScreen(3);
        Assert.True(GameHarness.RunUntil(() => GameUIManager.curTrack.id == "n4", 3));
        GameHarness.Tap("Track Editor");
        GameHarness.Tap("Track Delete");
        Assert.True(GameHarness.RunUntil(() => Shows("Cancel"), 1));
        GameHarness.Tap("Cancel");
        GameHarness.Run(0.5f);
        Assert.Contains("\"n4\"", Database);
        GameHarness.Tap("Track Delete");
        Confirm("DELETE CONTENT");
        Assert.True(GameHarness.RunUntil(() => !Shows("Popup Track Editor"), 3));
        Assert.DoesNotContain("\"n4\"", Database);
        Assert.True(GameHarness.RunUntil(() => !Cards.Contains("Song n4") && Cards.Contains("get more..."), 3));
    }
}
