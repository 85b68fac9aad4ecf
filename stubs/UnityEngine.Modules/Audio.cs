// Stand-in for the engine's audio: clips decoded from WAV, sources whose play position runs in real time, spectrum by FFT.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum FFTWindow
    {
        Rectangular,
        Triangle,
        Hamming,
        Hanning,
        Blackman,
        BlackmanHarris
    }

    public sealed class AudioClip : Object
    {
        internal float[] data = new float[0];

        AudioClip()
        {
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        internal static AudioClip Empty(string name)
        {
            return new AudioClip { name = name, channels = 1, frequency = 44100 };
        }

        // Reads a RIFF/WAVE file of 8- or 16-bit PCM; null when the bytes are not one.
        public static AudioClip FromWav(string name, byte[] wav)
        {
            if (wav == null || wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
            {
                return null;
            }
            int format = 0, ch = 0, rate = 0, bits = 0, dataAt = -1, dataLen = 0, pos = 12;
            while (pos + 8 <= wav.Length)
            {
                string id = Encoding.ASCII.GetString(wav, pos, 4);
                int len = BitConverter.ToInt32(wav, pos + 4), body = pos + 8;
                if (len < 0)
                {
                    break;
                }
                if (id == "fmt " && body + 16 <= wav.Length)
                {
                    format = BitConverter.ToUInt16(wav, body);
                    ch = BitConverter.ToInt16(wav, body + 2);
                    rate = BitConverter.ToInt32(wav, body + 4);
                    bits = BitConverter.ToInt16(wav, body + 14);
                }
                else if (id == "data")
                {
                    dataAt = body;
                    dataLen = Math.Min(len, wav.Length - body);
                }
                pos = body + len + (len & 1);
            }
            if ((format != 1 && format != 0xFFFE) || (bits != 8 && bits != 16) || ch < 1 || rate < 1 || dataAt < 0)
            {
                return null;
            }
            int frames = dataLen / (bits / 8 * ch);
            var d = new float[frames * ch];
            for (int i = 0; i < d.Length; i++)
            {
                d[i] = bits == 8 ? (wav[dataAt + i] - 128) / 128f : BitConverter.ToInt16(wav, dataAt + 2 * i) / 32768f;
            }
            return new AudioClip { name = name, data = d, samples = frames, channels = ch, frequency = rate };
        }

        // A silent clip of the given length (the engine's AudioClip.Create; stream is ignored).
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, data = new float[lengthSamples * channels], samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public sealed class AudioListener : Behaviour
    {
        // Pauses every source's play position while true.
        public static bool pause;
    }

    public sealed class AudioSource : Behaviour
    {
        static readonly List<AudioSource> all = new List<AudioSource>();

        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        float position;
        bool playing, paused;

        public AudioSource()
        {
            all.Add(this);
            ModuleLoop.Hook();
        }

        public float time
        {
            get { return position; }
            set { position = clip == null ? 0f : Mathf.Clamp(value, 0f, clip.length); }
        }

        public bool isPlaying
        {
            get { return playing && !paused; }
        }

        // Plays from the current time (set before Play), or restarts a playing or finished clip.
        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            if (isPlaying || position >= clip.length)
            {
                position = 0f;
            }
            playing = true;
            paused = false;
        }

        public void Pause()
        {
            paused = true;
        }

        public void UnPause()
        {
            paused = false;
        }

        public void Stop()
        {
            playing = paused = false;
            position = 0f;
        }

        internal static void Step(float dt)
        {
            if (AudioListener.pause)
            {
                return;
            }
            foreach (var s in ModuleLoop.Live(all))
            {
                if (!s.isPlaying)
                {
                    continue;
                }
                if (s.clip == null || s.clip.length <= 0f || !s.isActiveAndEnabled)
                {
                    s.Stop();
                    continue;
                }
                s.position += dt;
                if (s.position >= s.clip.length)
                {
                    if (s.loop)
                    {
                        s.position %= s.clip.length;
                    }
                    else
                    {
                        s.Stop();
                    }
                }
            }
        }

        public float[] GetSpectrumData(int numSamples, int channel, FFTWindow window)
        {
            var r = new float[numSamples];
            GetSpectrumData(r, channel, window);
            return r;
        }

        // Magnitudes of the FFT of the 2n samples that end at the play position, windowed, scaled by 1/n.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            int n = samples.Length;
            Array.Clear(samples, 0, n);
            // A length that is not a power of two leaves the array all zero without any message,
            // and lengths below 64 or above 8192 are accepted; Unity logs an error unless the
            // length is a power of two from 64 to 8192.
            if (!isPlaying || clip == null || clip.samples == 0 || n < 1 || (n & (n - 1)) != 0)
            {
                return;
            }
            int size = 2 * n, ch = Mathf.Clamp(channel, 0, clip.channels - 1);
            int end = (int)(position * clip.frequency);
            float gain = volume;
            var re = new double[size];
            var im = new double[size];
            for (int i = 0; i < size; i++)
            {
                int s = end - size + i;
                if (s >= 0 && s < clip.samples)
                {
                    re[i] = clip.data[s * clip.channels + ch] * gain * Window(window, i, size);
                }
            }
            Fft(re, im);
            for (int k = 0; k < n; k++)
            {
                samples[k] = (float)(Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / n);
            }
        }

        static double Window(FFTWindow w, int i, int size)
        {
            double x = 2 * Math.PI * i / (size - 1);
            switch (w)
            {
                case FFTWindow.Triangle: return 1 - Math.Abs(2.0 * i / (size - 1) - 1);
                case FFTWindow.Hamming: return 0.54 - 0.46 * Math.Cos(x);
                case FFTWindow.Hanning: return 0.5 - 0.5 * Math.Cos(x);
                case FFTWindow.Blackman: return 0.42 - 0.5 * Math.Cos(x) + 0.08 * Math.Cos(2 * x);
                case FFTWindow.BlackmanHarris: return 0.35875 - 0.48829 * Math.Cos(x) + 0.14128 * Math.Cos(2 * x) - 0.01168 * Math.Cos(3 * x);
                default: return 1;
            }
        }

        // In-place iterative radix-2 FFT; the length is a power of two.
        static void Fft(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    double t = re[i]; re[i] = re[j]; re[j] = t;
                    t = im[i]; im[i] = im[j]; im[j] = t;
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double ang = -2 * Math.PI / len, wr = Math.Cos(ang), wi = Math.Sin(ang);
                for (int i = 0; i < n; i += len)
                {
                    double cr = 1, ci = 0;
                    for (int k = 0; k < len / 2; k++)
                    {
                        int a = i + k, b = a + len / 2;
                        double xr = re[b] * cr - im[b] * ci, xi = re[b] * ci + im[b] * cr;
                        re[b] = re[a] - xr; im[b] = im[a] - xi;
                        re[a] += xr; im[a] += xi;
                        double nr = cr * wr - ci * wi;
                        ci = cr * wi + ci * wr;
                        cr = nr;
                    }
                }
            }
        }
    }
}
