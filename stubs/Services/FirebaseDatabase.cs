// Stand-in for the Firebase Realtime Database SDK: a JSON tree kept in a local file that the database URL names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        static readonly FirebaseDatabase defaultInstance = new FirebaseDatabase();

        public static FirebaseDatabase DefaultInstance
        {
            get { return defaultInstance; }
        }

        public DatabaseReference GetReference(string path)
        {
            return new DatabaseReference(Split(path));
        }

        internal static string[] Split(string path)
        {
            // Path segments are not checked here, so characters that Firebase refuses in a key,
            // such as '.', '#', '$', '[' or ']', pass through unchanged.
            return (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        // The database file: a file path or file:// URL as it is; an https URL -> persistentDataPath/<host>.json.
        internal static string FilePath()
        {
            var url = FirebaseApp.DefaultInstance.Options.DatabaseUrl;
            if (string.IsNullOrEmpty(url))
                return Path.Combine(Application.persistentDataPath, "database.json");
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                return new Uri(url).LocalPath;
            if (!url.Contains("://"))
                return url;
            // Nothing goes over the network: an https database URL only picks the name of a local
            // file, whereas Firebase reads and writes the hosted database at that URL.
            return Path.Combine(Application.persistentDataPath, new Uri(url).Host + ".json");
        }

        internal static JToken Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }
    }

    public class DatabaseReference
    {
        readonly string[] path;

        internal DatabaseReference(string[] path)
        {
            this.path = path;
        }

        public DatabaseReference Child(string pathString)
        {
            return new DatabaseReference(path.Concat(FirebaseDatabase.Split(pathString)).ToArray());
        }

        public Task<DataSnapshot> GetValueAsync()
        {
            var file = FirebaseDatabase.FilePath();
            return MainThread.RunTask(() =>
            {
                JToken node = Load(file);
                foreach (var key in path)
                    node = node is JObject obj ? obj[key] : null;
                return new DataSnapshot(path.LastOrDefault(), node);
            }, FirebaseApp.ResponseDelay);
        }

        // Writes the node; null (or JSON null / an empty object) removes it, with parents left empty.
        public Task SetRawJsonValueAsync(string jsonValue)
        {
            var file = FirebaseDatabase.FilePath();
            return MainThread.RunTask(() =>
            {
                var value = jsonValue == null ? null : FirebaseDatabase.Parse(jsonValue);
                var root = Load(file);
                if (path.Length == 0)
                    root = value as JObject ?? new JObject();
                else
                    Set(root, 0, value);
                var dir = Path.GetDirectoryName(Path.GetFullPath(file));
                Directory.CreateDirectory(dir);
                File.WriteAllText(file, root.ToString(Formatting.Indented));
                return true;
            }, FirebaseApp.ResponseDelay);
        }

        void Set(JObject parent, int i, JToken value)
        {
            var key = path[i];
            if (i < path.Length - 1)
            {
                var child = parent[key] as JObject ?? new JObject();
                Set(child, i + 1, value);
                value = child;
            }
            if (value == null || value.Type == JTokenType.Null || (value is JContainer c && c.Count == 0))
                parent.Remove(key);
            else
                parent[key] = value;
        }

        static JObject Load(string file)
        {
            return File.Exists(file) ? FirebaseDatabase.Parse(File.ReadAllText(file)) as JObject ?? new JObject() : new JObject();
        }
    }

    public class DataSnapshot
    {
        readonly JToken value;

        internal DataSnapshot(string key, JToken value)
        {
            Key = key;
            this.value = value;
        }

        public string Key { get; }

        // Children in the database's order: integer keys first by value, then the others by key.
        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                var children = value is JObject obj
                    ? obj.Properties().Select(p => new DataSnapshot(p.Name, p.Value))
                    : value is JArray array
                        ? array.Select((v, i) => new DataSnapshot(i.ToString(), v))
                        : Enumerable.Empty<DataSnapshot>();
                // Any key that parses as a long sorts numerically here, while Firebase puts first
                // only keys that fit in a 32-bit integer.
                return children.OrderBy(c => long.TryParse(c.Key, out var n) ? n : long.MaxValue)
                    .ThenBy(c => c.Key, StringComparer.Ordinal).ToList();
            }
        }

        public long ChildrenCount
        {
            get { return value is JContainer c ? c.Count : 0; }
        }

        public string GetRawJsonValue()
        {
            return value == null ? null : value.ToString(Formatting.None);
        }
    }
}
