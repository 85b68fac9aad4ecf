/*
 * Plays the music and the sounds. The built-in songs' MIDI and audio are read from the game's data
 * folder into allMidis and allMusics by name; downloaded ones are added by StageView, or read from
 * the download cache when a song downloaded in an earlier run is first played.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class UIManager : MonoBehaviour
{
    public static UIManager instance;

    public AudioSource musicAudioSource;
    public AudioSource soundAudioSource;
    public UISlider latencySlider;
    public List<AudioClip> sounds = new List<AudioClip>();
    public string dataFolder;

    public Dictionary<string, byte[]> allMidis = new Dictionary<string, byte[]>();
    public Dictionary<string, AudioClip> allMusics = new Dictionary<string, AudioClip>();

    private bool isDataLoaded;

    void Awake()
    {
        instance = this;
    }

    IEnumerator Start()
    {
        var files = Directory.Exists(dataFolder) ? Directory.GetFiles(dataFolder) : new string[0];
        foreach (var file in files.OrderBy(x => x))
        {
            var name = Path.GetFileNameWithoutExtension(file);
            var www = new WWW("file://" + file);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                UILogView.LogError("[UIManager] " + file + " " + www.error, false);
            }
            else if (file.EndsWith(".mid"))
            {
                allMidis[name] = www.bytes;
            }
            else if (file.EndsWith(".wav"))
            {
                allMusics[name] = www.GetAudioClip(false, false);
            }
        }
        isDataLoaded = true;
    }

    // Puts the named song on the music source from `time`, fading out what plays now; plays it
    // when `isPlay`, and keeps the same song playing unless `isRestart`.
    public IEnumerator DoPlayMusic(string name, float time, bool loop, float fadeTime, bool isPlay, bool isRestart, Action<bool> onDone)
    {
        while (!isDataLoaded)
        {
            yield return null;
        }
        if (!string.IsNullOrEmpty(name) && !allMusics.ContainsKey(name) && AssetBundlesHelper.instance.IsCached(name))
        {
            // A song downloaded in an earlier run is read from the download cache, as a play would.
            yield return AssetBundlesHelper.instance.DoGetContent<AudioClip>(name, name, (content, status) =>
            {
                if (content != null)
                    allMusics[name] = content as AudioClip;
            });
        }
        AudioClip clip;
        if (string.IsNullOrEmpty(name) || !allMusics.TryGetValue(name, out clip) || clip == null)
        {
            UILogView.LogError("[UIManager] Music '" + name + "' is not loaded", false);
            onDone(false);
            yield break;
        }
        if (musicAudioSource.clip != clip || !musicAudioSource.isPlaying || isRestart || !isPlay)
        {
            if (musicAudioSource.isPlaying)
            {
                yield return DoMusicFadeOut(fadeTime);
            }
            musicAudioSource.clip = clip;
            musicAudioSource.loop = loop;
            musicAudioSource.time = time;
            musicAudioSource.volume = 1;
            if (isPlay)
            {
                musicAudioSource.Play();
            }
        }
        onDone(true);
    }

    public IEnumerator DoLoadMidi(string name, Action<bool> onDone)
    {
        while (!isDataLoaded)
        {
            yield return null;
        }
        onDone(!string.IsNullOrEmpty(name) && allMidis.ContainsKey(name) && allMidis[name].Length > 0);
    }

    public IEnumerator DoMusicFadeOut(float seconds)
    {
        var volume = musicAudioSource.volume;
        for (float t = 0; t < seconds && musicAudioSource.isPlaying; t += Time.unscaledDeltaTime)
        {
            musicAudioSource.volume = Mathf.Lerp(volume, 0, t / seconds);
            yield return null;
        }
        musicAudioSource.Stop();
        musicAudioSource.volume = volume;
    }

    public static void MusicFadeOut(float seconds)
    {
        instance.StartCoroutine(instance.DoMusicFadeOut(seconds));
    }

    public void PlaySound(string name)
    {
        var clip = sounds.FirstOrDefault(x => x != null && x.name == name);
        if (clip == null)
        {
            UILogView.LogError("[UIManager] Sound '" + name + "' is missing", false);
            return;
        }
        soundAudioSource.clip = clip;
        soundAudioSource.Play();
    }
}
