using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static GameHarness;

public class EngineFlowTests
{
    static PlayerController Player => MapRegenaration.instance.player;

    static List<float> Watch(System.Func<float> value, System.Func<bool> until, float seconds)
    {
        var seen = new List<float>();
        Assert.True(RunUntil(() => { seen.Add(value()); return until(); }, seconds), Screen());
        return seen;
    }

    // UISplash fills its bar over frames, never backwards, to 100, then the splash hides in the game scene.
    [Fact]
    public void SplashFillsItsBarToFullThenHides()
    {
        NewFolder();
        GameScenes.Register();
        SceneManager.LoadScene(GameScenes.Splash);
        Run(FrameTime);
        var bar = Find("Loading Bar").GetComponent<Slider>();
        var seen = Watch(() => bar.value, () => !bar.gameObject.activeInHierarchy, 10);
        Assert.Equal(100, bar.value);
        Assert.Contains(seen, v => v > 0 && v < 75);
        Assert.Equal(seen.OrderBy(v => v), seen);
        Assert.Equal(GameScenes.Game, SceneManager.GetActiveScene().name);
        Assert.NotNull(GameUIManager.instance);
    }

    // StageView's loading bar fills over frames and empties at gameplay; each road clone keeps its own action point.
    [Fact]
    public void StageLoadFillsTheCardBarAndQueuesDistinctActionPoints()
    {
        Start();
        var load = Find("Stage").GetComponent<StageView>().imageLoad;
        Tap("Stage");
        var seen = Watch(() => load.fillAmount, () => Player.isCanTouch && !MapRegenaration.instance.isLoading, 15);
        Assert.Contains(seen, v => v > 0 && v < MapRegenaration.startFillAmount);
        Assert.Equal(1, seen.Max());
        Assert.Equal(0, load.fillAmount);
        var actions = MapRegenaration.instance.playerActionQueue.Prepend(Player.nextAction).ToList();
        Assert.True(actions.Count > 5);
        Assert.Equal(actions.Count, actions.Select(a => a.point).Distinct().Count());
        Assert.All(actions, a => Assert.True(a.mapType >= MapType.UP));
    }

    // With no taps the ball lives on the road up to the first turn and dies past it; Die's delayed call
    // shows the game-over popup 3 s later with restart and back; restart puts the ball back at the start. Both character kinds.
    [Theory, InlineData(0), InlineData(1)]
    public void BallDiesPastTheFirstTurnAndRestarts(int character)
    {
        Start();
        Player.characterIndex = character;
        PlayFirstStage();
        Assert.IsType(character == 0 ? typeof(DefaultCharacter) : typeof(TestAnimationCharacter), Player.character);
        var turn = Player.nextAction.point;
        Tap("Touch Panel");
        Assert.True(RunUntil(() => Player.isStart, 2));
        Assert.True(RunUntil(() => !Player.isStart, 20));
        Assert.True(Player.transform.position.y > turn.y);
        Run(2.5f);
        Assert.Null(Find("Popup GameOver", 0, false));
        Run(1);
        Assert.NotNull(Find("Popup GameOver"));
        Assert.Equal(128, Player.character.transform.Find("Dead Particle").GetComponent<ParticleSystem>().emittedCount);
        Assert.Null(Find("Reborn", 0, false));
        Assert.NotNull(Find("Back"));
        Tap("Restart");
        Run(0.5f);
        Assert.Null(Find("Popup GameOver", 0, false));
        Assert.True(Player.isCanTouch);
        Assert.Equal(Vector3.zero, Player.transform.position);
    }

    // Autoplay completes the stage with the animated character (the characterIndex setting) while the camera turns and zooms.
    [Fact]
    public void AutoplayCompletesWithTheAnimatedCharacterWhileTheCameraTurnsAndZooms()
    {
        NewFolder();
        GameScenes.settings["characterIndex"] = "1";
        Start(false);
        Random.InitState(1);
        Tap("Autoplay");
        PlayFirstStage();
        var cam = Find("Main Camera").GetComponent<Camera>();
        Tap("Touch Panel");
        Run(2);
        var angles = new HashSet<int>();
        var sizes = Watch(() => { angles.Add((int)cam.transform.eulerAngles.z); return cam.orthographicSize; }, () => Player.isCompleted, 40);
        Assert.True(angles.Count > 5, string.Join(",", angles));
        Assert.True(sizes.Max() - sizes.Min() >= 0.5f);
        Assert.IsType<TestAnimationCharacter>(Player.character);
        Assert.True(RunUntil(() => Text("Process Text") == "100<size=20>%</size>", 6), Screen());
    }

    // Taps at each turn's nearest frame pass the turns, the small roads' corners and the jumps, a jump's tap even a frame
    // early (the landing margin).
    [Fact]
    public void TimelyTapsPassTurnsCornersAndJumpsEvenAFrameEarly()
    {
        Start();
        PlayFirstStage();
        Tap("Touch Panel");
        var jumps = 0;
        Assert.True(RunUntil(() =>
        {
            var next = Player.nextAction;
            var distance = next == null ? 0 : (next.point - Player.transform.position).magnitude;
            if (Player.isStart && next != null && distance <= Player.speed * (next.isJump ? 1.5f : 0.5f) && distance > (next.isJump ? Player.speed * 0.5f : -1))
            {
                jumps += next.isJump ? 1 : 0;
                Tap("Touch Panel");
            }
            return Find("Popup GameOver", 0, false) != null;
        }, 30));
        Assert.True(jumps > 0);
        Assert.True(RunUntil(() => Text("Process Text") == "100<size=20>%</size>", 3), Screen());
    }

    // Pause holds the ball and the music; resume lets both go on.
    [Fact]
    public void PauseHoldsTheBallAndTheMusicUntilResume()
    {
        Start();
        Tap("Autoplay");
        PlayFirstStage();
        Tap("Touch Panel");
        Run(2);
        var music = UIManager.instance.musicAudioSource;
        Tap("Pause");
        Run(FrameTime);
        var at = Player.transform.position;
        var time = music.time;
        Run(1);
        Assert.Equal(at, Player.transform.position);
        Assert.Equal(time, music.time);
        Assert.False(music.isPlaying);
        Tap("Resume");
        Run(0.5f);
        Assert.True(music.isPlaying && music.time > time && Player.isStart);
        Assert.NotEqual(at, Player.transform.position);
    }

    // PopupMesBox's OK first hides the box and runs its action only when the hide tween ends.
    [Fact]
    public void MessageBoxRunsItsActionAfterHiding()
    {
        Start();
        int ok = 0, cancel = 0;
        GameUIManager.MesBox.Show("Love it...!?", "Rate", "Thank you!", false, () => ok++, () => cancel++);
        Run(0.5f);
        Tap("OK");
        Run(FrameTime);
        Assert.Equal(0, ok);
        Assert.NotNull(Find("Popup MesBox"));
        Run(0.5f);
        Assert.Equal((1, 0), (ok, cancel));
        Assert.Null(Find("Popup MesBox", 0, false));
    }
}
