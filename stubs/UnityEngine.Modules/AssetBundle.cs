// Stand-in for the engine's AssetBundle over a plain format: a zip of named files (WAV clips, text, raw bytes).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public byte[] bytes { get; private set; }

        internal TextAsset(byte[] bytes)
        {
            this.bytes = bytes ?? new byte[0];
        }

        public string text
        {
            get { return new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF'); }
        }
    }

    public class AssetBundle : Object
    {
        Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        readonly List<Object> loaded = new List<Object>();

        AssetBundle()
        {
        }

        internal static bool IsBundle(byte[] data)
        {
            return data != null && data.Length >= 4 && data[0] == 'P' && data[1] == 'K' && (data[2] == 3 || data[2] == 5);
        }

        // Null when the bytes are not a zip.
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (!IsBundle(binary))
            {
                Debug.LogError("The AssetBundle can't be loaded because it is not a valid bundle.");
                return null;
            }
            try
            {
                var b = new AssetBundle();
                using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                {
                    foreach (var e in zip.Entries.Where(e => !e.FullName.EndsWith("/")))
                    {
                        using (var s = e.Open())
                        {
                            var ms = new MemoryStream();
                            s.CopyTo(ms);
                            b.files[e.FullName.ToLowerInvariant()] = ms.ToArray();
                        }
                    }
                }
                return b;
            }
            catch (InvalidDataException)
            {
                Debug.LogError("The AssetBundle can't be loaded because it is not a valid bundle.");
                return null;
            }
        }

        public string[] GetAllAssetNames()
        {
            return files.Keys.ToArray();
        }

        // By full entry name, file name, or file name without extension (case-insensitive).
        // T is AudioClip (WAV), TextAsset, or byte[].
        public T LoadAsset<T>(string name)
        {
            // A null name gives default(T) in this stub, whereas Unity throws for a null asset
            // name.
            string key = name == null ? null : files.Keys.FirstOrDefault(k => Matches(k, name.ToLowerInvariant()));
            if (key == null)
            {
                return default(T);
            }
            // Each call decodes a new object, so two loads of one name give two separate
            // instances, each added to loaded; Unity returns the same loaded asset for repeated
            // loads.
            object asset = null;
            if (typeof(T) == typeof(byte[]))
            {
                asset = files[key].ToArray();
            }
            else if (typeof(T).IsAssignableFrom(typeof(AudioClip)))
            {
                asset = AudioClip.FromWav(Path.GetFileNameWithoutExtension(key), files[key]);
            }
            else if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                asset = new TextAsset(files[key]) { name = Path.GetFileNameWithoutExtension(key) };
            }
            if (asset is Object)
            {
                loaded.Add((Object)asset);
            }
            return asset is T ? (T)asset : default(T);
        }

        static bool Matches(string key, string name)
        {
            return key == name || Path.GetFileName(key) == name || Path.GetFileNameWithoutExtension(key) == name;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name)
        {
            return new AssetBundleRequest(LoadAsset<T>(name));
        }

        // Drops the files; with true also destroys the assets loaded from it.
        public void Unload(bool unloadAllLoadedObjects)
        {
            files = new Dictionary<string, byte[]>();
            if (unloadAllLoadedObjects)
            {
                loaded.ForEach(o => Object.DestroyImmediate(o));
            }
            loaded.Clear();
        }
    }

    // Loading is done at once, so the request is complete when made. The asset is an object because byte[] is allowed.
    public class AssetBundleRequest : CustomYieldInstruction
    {
        public object asset { get; private set; }

        internal AssetBundleRequest(object asset)
        {
            this.asset = asset;
        }

        public bool isDone
        {
            get { return true; }
        }

        public float progress
        {
            get { return 1f; }
        }

        public override bool keepWaiting
        {
            get { return false; }
        }
    }
}
