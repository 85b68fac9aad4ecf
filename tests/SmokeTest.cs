/*
 * Starts the game with autoplay on, plays the first stage, then waits for the progress text to
 * read 100%.
 */
using Xunit;

public class SmokeTest
{
    [Fact]
    public void AutoplayCompletesTheFirstStage()
    {
        GameHarness.Start();
        GameHarness.Tap("Autoplay");
        GameHarness.PlayFirstStage();
        GameHarness.Tap("Touch Panel");
        // If the wait times out, the screen dump becomes the failure message.
        Assert.True(GameHarness.RunUntil(() => GameHarness.Text("Process Text") == "100<size=20>%</size>", 40), GameHarness.Screen());
    }
}
