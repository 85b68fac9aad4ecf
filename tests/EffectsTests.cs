using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;
using static GameHarness;

public class EffectsTests
{
    // A mono 16-bit WAV of a sine tone (amplitude 0 gives silence).
    static byte[] Wav(double hz, double amplitude, int rate = 22050, double seconds = 3)
    {
        int n = (int)(rate * seconds);
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write(Encoding.ASCII.GetBytes("RIFF"));
        w.Write(36 + n * 2);
        w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16);
        w.Write((short)1);
        w.Write((short)1);
        w.Write(rate);
        w.Write(rate * 2);
        w.Write((short)2);
        w.Write((short)16);
        w.Write(Encoding.ASCII.GetBytes("data"));
        w.Write(n * 2);
        for (int i = 0; i < n; i++)
        {
            w.Write((short)(amplitude * 32000 * Math.Sin(2 * Math.PI * hz * i / rate)));
        }
        return ms.ToArray();
    }

    static bool Near(Color a, Color b)
    {
        return Mathf.Abs(a.r - b.r) + Mathf.Abs(a.g - b.g) + Mathf.Abs(a.b - b.b) + Mathf.Abs(a.a - b.a) < 0.01f;
    }

    // During gameplay a playing tone on the music source makes SpectrumHelper fire OnRhythm, which squashes the ball,
    // and emit rhythm particles; silence does neither, nor does the tone once the Rhythm toggle is off.
    [Fact]
    public void SpectrumFiresOnRhythmAndEmitsOnlyForSoundWhileOn()
    {
        Start();
        PlayFirstStage();
        var music = UIManager.instance.musicAudioSource;
        var particles = Find("Rhythm Particles").GetComponent<ParticleSystem>();
        int beats = 0, emitted = 0;
        var ball = MapRegenaration.instance.player.character.playerMain;
        var squash = 1f;
        SpectrumHelper.instance.OnRhythm.AddListener(() => beats++);
        Func<double, (int, int)> play = amplitude =>
        {
            music.clip = AudioClip.FromWav("tone", Wav(431, amplitude));
            music.Play();
            beats = 0;
            emitted = particles.emittedCount;
            squash = 1;
            for (var i = 0; i < 60; i++)
            {
                Run(FrameTime);
                squash = Mathf.Min(squash, ball.localScale.y);
            }
            return (beats, particles.emittedCount - emitted);
        };
        Assert.Equal((0, 0), play(0));
        var (toneBeats, toneEmitted) = play(0.9);
        Assert.True(toneBeats > 0 && toneEmitted > 0 && squash < 0.9f, toneBeats + " " + toneEmitted + " " + squash);
        Tap("Rhythm");
        Assert.Equal((0, 0), play(0.9));
    }

    // BGColorHelper tweens the background and the light, together, to each next colour in turn, blending on the way.
    [Fact]
    public void BackgroundAndLightCycleThroughTheirColours()
    {
        Start();
        var bg = BGColorHelper.instance;
        var sprite = bg.GetComponent<SpriteRenderer>();
        Func<int> current = () => Array.FindIndex(bg.bgColors, c => Near(c, sprite.color));
        Assert.True(RunUntil(() => current() >= 0, 10));
        int k = current();
        bool blended = false;
        for (int step = 1; step <= 3; step++)
        {
            int next = (k + step) % 3;
            Assert.True(RunUntil(() => { blended |= current() < 0; return current() == next; }, 10));
            Run(0.5f);
            var light = bg.lightColors[next];
            light.a = 0.13725491f;
            Assert.True(Near(BGColorHelper.GetColor()[1], light));
            Assert.Equal(sprite.color, BGColorHelper.GetColor()[0]);
        }
        Assert.True(blended);
    }

    // A star's move effect on a clip named with Idle waits that clip out, then lands, calls back and goes back to the pool.
    [Fact]
    public void MoveEffectOnAnIdleClipLandsAndCallsBack()
    {
        Start();
        var efx = MapRegenaration.instance.player.objMoveEfxPrefab.Spawn();
        efx.zoomClips = new[] { new AnimationClip() { name = "Idle", length = 0.5f } };
        var done = false;
        efx.Run(ObjectMoveType.STAR, Vector3.zero, Vector3.right, 0, 0, Vector3.up, () => done = true);
        Assert.True(RunUntil(() => done && !efx.gameObject.activeSelf, 5));
        Assert.Equal(Vector3.right, efx.transform.localPosition);
    }

    class Probe : EventTrigger
    {
        public List<string> log = new List<string>();
        public override void OnPointerEnter(PointerEventData e) => log.Add("enter");
        public override void OnPointerExit(PointerEventData e) => log.Add("exit");
    }

    static void Click()
    {
        Input.SetMouseButton(0, true);
        Run(FrameTime);
        Input.SetMouseButton(0, false);
        Run(FrameTime);
    }

    // The VR cursor follows the mouse; entering, clicking and leaving a UI object's trigger collider reach its
    // pointer handlers and click its Button; a click on nothing clicks nothing.
    [Fact]
    public void VRCursorFollowsTheMouseAndClicksTheUIItTouches()
    {
        NewFolder();
        var cursor = new GameObject("Cursor").AddComponent<VRCursor>();
        cursor.xSens = cursor.ySens = 0.01f;
        cursor.transform.position = new Vector3(0, 0, 2);
        cursor.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
        var ui = new GameObject("UI");
        ui.transform.position = new Vector3(3, 2, 2);
        ui.AddComponent<BoxCollider>().isTrigger = true;
        int clicks = 0;
        ui.AddComponent<Button>().onClick.AddListener(() => clicks++);
        var probe = ui.AddComponent<Probe>();
        Input.mousePosition = new Vector3(100, 100, 0);
        Run(FrameTime);
        Assert.Equal(new Vector3(1, 0, 2), cursor.transform.position);
        Assert.Equal(cursor.transform.position, VRInputModule.cursorPosition);
        Click();
        Input.mousePosition = new Vector3(300, 300, 0);
        Run(FrameTime);
        Assert.Equal(new[] { "enter" }, probe.log);
        Assert.Equal(0, clicks);
        Click();
        Assert.Equal(1, clicks);
        Input.mousePosition = new Vector3(100, 100, 0);
        Run(FrameTime);
        Click();
        Assert.Equal(new[] { "enter", "exit" }, probe.log);
        Assert.Equal(1, clicks);
    }
}
