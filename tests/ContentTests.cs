/*
 * Drives the game's content loading and saving through real requests. A local HttpListener serves
 * fixed bytes and counts requests, DeadUrl gives a loopback address with no listener, and Get
 * steps engine frames until a callback-style call answers with an asset and a status. The bundle
 * and content tests fetch through AssetBundlesHelper, then stop the server so later reads can
 * succeed only from the cache. The save test round-trips a UserData record through StorageHelper,
 * including a failed overwrite and missing or broken files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class ContentTests
{
    // Serves the given paths on 127.0.0.1 (404 for the rest) and counts the requests.
    class Server : IDisposable
    {
        readonly HttpListener http = new HttpListener();
        /// <summary>
        /// The port comes from DeadUrl, so the listener claims a port that was free a moment
        /// earlier, and the trailing slash makes Url a valid listener prefix.
        /// </summary>
        public readonly string Url = DeadUrl();
        /// <summary>
        /// Counts every request, 404s included; ContentIsCachedAndReadOffline checks that it stays
        /// 0 when the connection probe fails.
        /// </summary>
        public int Hits;

        public Server(Dictionary<string, byte[]> files)
        {
            http.Prefixes.Add(Url);
            http.Start();
            Task.Run(() =>
            {
                while (http.IsListening)
                {
                    try
                    {
                        // GetContext blocks until a request arrives and throws once the listener
                        // stops; the empty catch swallows that, and the loop ends on the next
                        // IsListening check.
                        var c = http.GetContext();
                        Interlocked.Increment(ref Hits);
                        // Lookup is by AbsolutePath, so server.Url + "songs" arrives as "/songs"
                        // and gets 200 with the zip, while "/none" gets 404.
                        c.Response.StatusCode = files.TryGetValue(c.Request.Url.AbsolutePath, out var body) ? 200 : 404;
                        // On a 404 the body is null, so zero bytes are written.
                        c.Response.OutputStream.Write(body ?? new byte[0], 0, body?.Length ?? 0);
                        c.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        public void Dispose()
        {
            // The tests call Dispose explicitly and the using block calls it again, so this check
            // turns the second call into a no-op.
            if (http.IsListening)
            {
                // Under Mono, Close alone leaves IsListening true, and the serving loop would spin on.
                http.Stop();
                http.Close();
            }
        }
    }

    // A local address that nothing listens on.
    static string DeadUrl()
    {
        // Port 0 lets the system pick a free port, and stopping the listener releases it, so
        // connections to the returned address fail unless a Server later claims it.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
        l.Stop();
        return url;
    }

    // Runs frames at about real time (the download runs on a worker) until the callback answers; the
    // download time-out is raised, since a name lookup here may take seconds.
    static (object asset, int status) Get(Action<Action<object, int>> call)
    {
        (object, int)? result = null;
        // The nullable tuple lets the loop tell an answer carrying a null asset from no answer at
        // all.
        call((asset, status) => result = (asset, status));
        // With a 5 ms sleep per iteration, 4000 iterations wait at least 20 s before the "no
        // answer" assertion fails.
        for (int i = 0; i < 4000 && result == null; i++)
        {
            Thread.Sleep(5);
            EngineLoop.Frame(GameHarness.FrameTime);
        }
        Assert.True(result != null, "no answer");
        return result.Value;
    }

    static byte[] Zip(string name, byte[] data)
    {
        // The file is written at persistentDataPath/bundle/<name> and the folder is zipped, so an
        // entry such as Songs/Data.bytes keeps its relative path, which comes back lower-cased as
        // songs/data.bytes from GetAllAssetNames.
        var dir = Path.Combine(Application.persistentDataPath, "bundle");
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, name)));
        File.WriteAllBytes(Path.Combine(dir, name), data);
        ZipFile.CreateFromDirectory(dir, dir + ".zip");
        return File.ReadAllBytes(dir + ".zip");
    }

    // A bundle is downloaded and cached by version, its asset read back offline; missing asset, 404 and unknown host.
    [Fact]
    public void BundleIsCachedAndReadOffline()
    {
        GameHarness.Start();
        var h = AssetBundlesHelper.instance;
        h.timeOut = 1000;
        var data = new byte[] { 1, 2, 3 };
        using (var server = new Server(new Dictionary<string, byte[]> { { "/songs", Zip("Songs/Data.bytes", data) } }))
        {
            var url = server.Url + "songs";
            Assert.False(h.IsCached(url, 1));
            var bundle = Get(cb => h.GetAssetBundle(url, 1, (b, s) => cb(b, s)));
            Assert.Equal((int)AssetBundleStatus.Done, bundle.status);
            Assert.Equal(new[] { "songs/data.bytes" }, ((AssetBundle)bundle.asset).GetAllAssetNames());
            Assert.True(h.IsCached(url, 1));
            // Only version 1 was fetched, so the same url at version 2 is not cached.
            Assert.False(h.IsCached(url, 2));
            Assert.Equal((int)AssetBundleStatus.UrlNotFound, Get(cb => h.GetAsset<byte[]>(server.Url + "none", 1, "data", cb)).status);
            // After the server stops, the next two reads can succeed only from what the version-1
            // download cached.
            server.Dispose();
            Assert.Equal(data, Get(cb => h.GetAsset<byte[]>(url, 1, "data", cb)).asset);
            Assert.Equal((int)AssetBundleStatus.AssetNotFound, Get(cb => h.GetAsset<byte[]>(url, 1, "other", cb)).status);
            // The .invalid top-level domain never resolves, so the lookup failure maps to
            // NoInternet.
            Assert.Equal((int)AssetBundleStatus.NoInternet, Get(cb => h.GetAsset<byte[]>("http://nohost.invalid/songs", 1, "data", cb)).status);
        }
    }

    // DoGetContent caches a download and reads it offline; no connection, 404 and unknown host fail without caching.
    [Fact]
    public void ContentIsCachedAndReadOffline()
    {
        GameHarness.Start();
        var h = AssetBundlesHelper.instance;
        h.timeOut = 1000;
        var song = new byte[] { 9, 8, 7 };
        // Starting DoGetContent as a coroutine on h lets Get advance it frame by frame.
        Func<string, string, (object asset, int status)> get = (url, file) => Get(cb => h.StartCoroutine(h.DoGetContent<byte[]>(url, file, cb)));
        using (var server = new Server(new Dictionary<string, byte[]> { { "/song", song } }))
        {
            var probe = ConnectionHelper.instance.probeUrl;
            // Pointing the probe at a dead address makes the connection check fail, and Hits
            // staying 0 shows the file was then never requested; the original probe is restored
            // afterwards.
            ConnectionHelper.instance.probeUrl = DeadUrl();
            ConnectionHelper.instance.timeOut = 1000;
            Assert.Equal((int)AssetBundleStatus.NoInternet, get(server.Url + "song", "song.midi").status);
            Assert.Equal(0, server.Hits);
            ConnectionHelper.instance.probeUrl = probe;
            Assert.Equal((int)AssetBundleStatus.UrlNotFound, get(server.Url + "none", "song.midi").status);
            Assert.Equal((int)AssetBundleStatus.NoInternet, get("http://nohost.invalid/song", "song.midi").status);
            // None of the three failures left a cached copy.
            Assert.False(h.IsCached("song.midi"));
            Assert.Equal(song, get(server.Url + "song", "song.midi").asset);
            Assert.Equal(song, File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "song.midi")));
            server.Dispose();
            Assert.Equal(song, get(server.Url + "song", "song.midi").asset);
        }
    }

    /// <summary>
    /// Lacks [Serializable], so saving it fails and the earlier save with currentLife 5 must
    /// survive.
    /// </summary>
    class Unsaved
    {
    }

    // The game's record survives a save, an overwrite, a failed overwrite (data that can't be serialized) and a load;
    // a missing or broken file gives null.
    [Fact]
    public void SavedDataRoundTrip()
    {
        // broken.gd is later written into this folder to give LoadData("broken") a file it cannot
        // parse.
        var folder = GameHarness.NewFolder();
        var data = new UserData { currentLife = 3, email = "a@b.c" };
        data.stages.Add(new Stage { id = "track0", rank = 2, bestScore = 42 });
        data.tracks.Add(new Track { id = "track0", zoomCam = new[] { 8f } });
        StorageHelper.SaveData<UserData>("userdata", data);
        data.currentLife = 5;
        StorageHelper.SaveData<UserData>("userdata", data);
        StorageHelper.SaveData<object>("userdata", new Unsaved());
        var back = (UserData)StorageHelper.LoadData<UserData>("userdata");
        // lifeMax 15 is never set by the test, so it comes from the record's default gameConfig
        // surviving the round trip.
        Assert.Equal(new object[] { 5, "a@b.c", "track0", 2, 42, 8f, 15 }, new object[] { back.currentLife, back.email,
            back.stages[0].id, back.stages[0].rank, back.stages[0].bestScore, back.tracks[0].zoomCam[0], back.gameConfig.lifeMax });
        Assert.Null(StorageHelper.LoadData<UserData>("missing"));
        File.WriteAllText(Path.Combine(folder, "broken.gd"), "junk");
        Assert.Null(StorageHelper.LoadData<UserData>("broken"));
    }
}
