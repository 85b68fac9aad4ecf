using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class AssetBundlesHelper : MonoBehaviour {

	public static AssetBundlesHelper instance;

    /// <summary>
    /// A download is dropped after this many seconds without any progress; this limits stalls, not
    /// the total download time, because the timer resets whenever progress moves.
    /// </summary>
    public float timeOut = 5;

    public static event AssetDownloadProgressAction OnAssetDownloadProgress;

    /// <summary>
    /// process is the raw 0–1 request progress; startProcess and endProcess are passed through as
    /// given, so the listener decides how to map the fraction into its range.
    /// </summary>
    public delegate void AssetDownloadProgressAction(string title, float process, float startProcess, float endProcess);
    // Use this for initialization
    void Awake () {
		instance = this;		
	}

    /// <summary>
    /// Must be run as a coroutine by the caller. T only selects how the cached file is read back:
    /// AudioClip, byte[], or anything else, which reports Done with a null object. Every path that
    /// finishes calls result once and then stops.
    /// </summary>
    public IEnumerator DoGetContent<T>(string bundleURL, string fileName, Action<object, int> result, float startProcess = 0, float endProcess = 1)
    {
        // Stays Checking unless a branch sets it, so a few failures report Checking: an empty
        // bundleURL with no cached file, a download that returns no bytes, or a written file that
        // cannot be found.
        AssetBundleStatus status = AssetBundleStatus.Checking;

        bool fileIsExisted = true;
        float elapsedTime = 0;
        float lastProcess = 0;

        // The cache key is the bare fileName, so a cached file is reused whatever bundleURL is
        // passed, and two URLs with the same fileName share one file.
        string path = Application.persistentDataPath + "/" + fileName;
        // Shortens the URL for logs by keeping its first and last thirds, e.g. a 30-character URL
        // keeps characters 0–9 and 20–29 around "...". bundleURL must not be null, since Length is
        // read before any null check.
        int urlLength = bundleURL.Length / 3;
        string urlSubstring =bundleURL.Substring(0, urlLength)+"..."+ bundleURL.Substring(urlLength*2);

        float endDownloadProcess = endProcess;

        // Downloads only when no cached copy exists; an empty URL with no cached copy falls
        // through to the not-found branch at the end.
        if (!File.Exists(path)&&!string.IsNullOrEmpty(bundleURL))
        {
            UILogView.Log("[DoGetContent] "+ urlSubstring + "\nFileName: " + fileName + "\nFileType" + typeof(T));
            fileIsExisted = false;
            // The reported range during download ends at 90% of endProcess, scaled from zero
            // rather than from startProcess, e.g. start 0.5 and end 1 give 0.5 to 0.9.
            endDownloadProcess = endProcess * 0.9f;

            bool isConnected = false;
            // Waits for ConnectionHelper's check to finish and captures its answer through the
            // callback before deciding whether to download.
            yield return ConnectionHelper.instance.DoCheck((connect) =>
            {
                isConnected = connect;
            });

            if (isConnected)
            {
                using (WWW www = new WWW(bundleURL))
                {
                    // elapsedTime grows only while progress is unchanged between frames, e.g. with
                    // timeOut 5 and progress frozen at 0.4 the request is dropped about five
                    // seconds after it last moved; yield break inside the using block still
                    // disposes the request.
                    while (!www.isDone)
                    {
                        if (lastProcess == www.progress)
                            elapsedTime += Time.deltaTime;
                        else
                        {
                            elapsedTime = 0;
                            lastProcess = www.progress;
                        }
                        if (OnAssetDownloadProgress != null)
                            OnAssetDownloadProgress("Downloading...", www.progress, startProcess, endDownloadProcess);

                        if (elapsedTime >= timeOut)
                        {
                            AnalyticsHelper.instance.LoadContent("Error", "time out");
                            UILogView.LogError("[DoGetContent] Error time out");
                            
                            status = AssetBundleStatus.TimeOut;
                            result(null, (int)status);
                            yield break;
                        }

                        yield return null;
                    }
                    if (www.isDone && !string.IsNullOrEmpty(www.error))
                    {
                        AnalyticsHelper.instance.LoadContent("Error", www.error);
                        UILogView.LogError("[DoGetContent] Error " + www.error);

                        // The status depends on the error text: only a host-resolution failure
                        // maps to NoInternet, and every other error maps to UrlNotFound.
                        if (www.error.Contains("Couldn't resolve host name"))
                            status = AssetBundleStatus.NoInternet;
                        else
                            status = AssetBundleStatus.UrlNotFound;

                        result(null, (int)status);
                        yield break;
                    }
                    // An empty response body skips the write, and with no cached file the final
                    // branch then reports with the status still Checking.
                    if (www.isDone && string.IsNullOrEmpty(www.error) && www.bytes.Length > 0)
                    {
                        byte[] data = www.bytes;
                        // The file did not exist when the coroutine began, so this is true only if
                        // it was created while the download ran, e.g. by another call using the
                        // same fileName.
                        if (File.Exists(path))
                        {
                            using (FileStream stream = File.Open(path, FileMode.OpenOrCreate))
                            {
                                stream.Write(data, 0, data.Length);
                                stream.Close();
                                UILogView.Log("[DoGetContent] OverrideDone: " + fileName + "\n" + path);
                            }
                        }
                        else
                        using (FileStream stream = File.Create(path))
                        {
                            stream.Write(data, 0, data.Length);
                            stream.Close();
                            UILogView.Log("[DoGetContent] Create Done: " + fileName + "\n" + path);
                        }
                        // Confirms the write before the read-back; if the file is missing, the
                        // caller gets the status as it stands, still Checking.
                        if (!File.Exists(path))
                        {
                            UILogView.Log("Wait: File not Exists: " + fileName);                          
                            result(null, (int)status);
                            yield break;
                        }
                    }
                }
            }
            else
            {
                AnalyticsHelper.instance.LoadContent("Error", "No internet");
                status = AssetBundleStatus.NoInternet;
                result(null, (int)status);
                yield break;
            }
        }
        if (File.Exists(path))
        {
            UILogView.Log("[DoLoadContent] " + urlSubstring + "\nFileName: " + fileName + "\nFileType" + typeof(T));
            using WWW localWWW = new WWW("file://" + path);
            while (!localWWW.isDone)
            {
                yield return null;
            }
            if (!string.IsNullOrEmpty(localWWW.error))
            {
                AnalyticsHelper.instance.LoadContent("Error", localWWW.error);
                UILogView.LogError("[DoLoadContent] Error " + fileName + "\n" + localWWW.error);

                status = AssetBundleStatus.AssetNotFound;
                result(null, (int)status);
                yield break;
            }
            if (typeof(T) == typeof(AudioClip))
            {
                // The clip is built as non-3D and not streamed; a zero-length clip is treated as a
                // broken cache, so the file is deleted and the next call downloads it again.
                var audioClip = localWWW.GetAudioClip(false, false);
                if (audioClip.length > 0)
                {
                    AnalyticsHelper.instance.LoadContent("Done", string.Empty);
                    UILogView.Log("[DoLoadContent] Done " + fileName + " ");
                    status = AssetBundleStatus.Done;
                    result(audioClip, (int)status);
                    yield break;
                }
                else
                {
                    AnalyticsHelper.instance.LoadContent("Error", "Open file");
                    UILogView.LogError("[DoLoadContent] Error Delete " + fileName + " ");

                    File.Delete(path);                
                    status = AssetBundleStatus.AssetNotFound;
                    result(null, (int)status);
                    yield break;
                }
            }
            // Same rule for raw bytes, except that an empty file reports AssetNull instead of
            // AssetNotFound.
            if (typeof(T) == typeof(byte[]))
            {
                var bytes = localWWW.bytes;
                if (bytes.Length > 0)
                {
                    AnalyticsHelper.instance.LoadContent("Done", string.Empty);
                    UILogView.Log("[DoLoadContent] Done " + fileName + " ");
                    status = AssetBundleStatus.Done;
                    result(bytes, (int)status);
                    yield break;
                }
                else
                {
                    AnalyticsHelper.instance.LoadContent("Error", "Open file");
                    UILogView.LogError("[DoLoadContent] Error -> Delete " + fileName + " ");

                    File.Delete(path);
                    status = AssetBundleStatus.AssetNull;
                    result(null, (int)status);
                    yield break;
                }
            }
            // Any other T is not loaded: the caller gets Done with a null object, which only tells
            // it that the file is cached.
            status = AssetBundleStatus.Done;
            result(null, (int)status);
            yield break;
        }
        else
        {
            AnalyticsHelper.instance.LoadContent("Error", "Not found");
            UILogView.LogError("[DoLoadContent] NotFound " + fileName + "\n" + status.ToString());

            result(null, (int)status);
            yield break;
        }
    }

    /// <summary>
    /// Checks only the raw-file cache used by DoGetContent, keyed by fileName; the overload below
    /// checks the versioned bundle cache instead.
    /// </summary>
    public bool IsCached(string fileName)
    {
        string path = Application.persistentDataPath + "/" + fileName;
        return File.Exists(path);
    }
    /// <summary>
    /// File.Delete does not throw for a missing file; other failures, such as I/O or permission
    /// errors, are logged and swallowed.
    /// </summary>
    public void Delete(string fileName)
    {
        string path = Application.persistentDataPath + "/" + fileName;
        try
        {
            File.Delete(path);
        }
        catch (Exception ex)
        {
            UILogView.LogError("[AssetBundlesHelper] Delete: Exception: " + ex.Message);
        }
    }

    /// <summary>
    /// Runs DoGetAsset as a coroutine on this component, so the download stops if this GameObject
    /// is deactivated or destroyed.
    /// </summary>
    public void GetAsset<T>(string bundleURL,int version, string assetName, Action<object,int> result, float startProcess = 0, float endProcess = 1, bool unloadsAllAssetsInIheBundle = false)
    {
        StartCoroutine(DoGetAsset<T>(bundleURL, version, assetName, result, startProcess, endProcess,unloadsAllAssetsInIheBundle));
    }
    public IEnumerator DoGetAsset<T>(string bundleURL,int version, string assetName, Action<object, int> result, float startProcess = 0, float endProcess = 1, bool unloadsAllAssetsInIheBundle = false)
    {
        UILogView.Log("[DoGetAsset] " + bundleURL + " "+version +" "+ assetName + " " + typeof(T));
        // Waits for Unity's cache to be ready before LoadFromCacheOrDownload uses it.
        while (!Caching.ready)
        {
            yield return null;
        }
        if (string.IsNullOrEmpty(assetName))
        {
            UILogView.LogError("[DoGetAsset] Error assetName NULL");
            result(null, (int)AssetBundleStatus.AssetNull);
            yield break;
        }
        // version picks the cached copy: the same URL with a new version number downloads again,
        // while an unchanged one loads from the cache.
        using (WWW www = WWW.LoadFromCacheOrDownload(bundleURL,version))
        {
            float elapsedTime = 0;
            float lastProcess = 0;
            while (!www.isDone)
            {
                if (lastProcess == www.progress)
                    elapsedTime += Time.deltaTime;
                else
                {
                    elapsedTime = 0;
                    lastProcess = www.progress;
                }
                if(OnAssetDownloadProgress!=null)
                    OnAssetDownloadProgress("Downloading...",www.progress, startProcess, endProcess);

                if (elapsedTime >= timeOut)
                {
                    UILogView.LogError("[DoGetAsset] Error time out");
                    result(null, (int)AssetBundleStatus.TimeOut);
                    yield break;                    
                }
                yield return null;
            }
            if (!string.IsNullOrEmpty(www.error))
            {
                UILogView.LogError("[DoGetAsset] Error " + www.error);

                if (www.error.Contains("Couldn't resolve host name"))
                {
                    result(null, (int)AssetBundleStatus.NoInternet);
                }
                else
                    result(null, (int)AssetBundleStatus.UrlNotFound);
                yield break;
            }
            if (www.isDone && www.assetBundle != null)
            {
                AssetBundle assetBundle = www.assetBundle;

                string[] names = assetBundle.GetAllAssetNames();
                // Asset names from the bundle are compared by substring; a match here can still
                // load nothing, and that case reports AssetNull.
                if (names.Any(x => x.Contains(assetName)))
                {
                    AssetBundleRequest request = assetBundle.LoadAssetAsync<T>(assetName);
                    while (!request.isDone)
                    {
                        yield return null;
                    }
                    if (request.isDone && request.asset != null)
                    {
                        if (OnAssetDownloadProgress != null)
                            OnAssetDownloadProgress("Processing...", 1, startProcess, endProcess);

                        UILogView.Log("[DoGetAsset] Done " + assetName + " ");
                        result(request.asset, (int)AssetBundleStatus.Done);
                    }
                    else
                    {
                        UILogView.LogError("[DoGetAsset] Error " + assetName + " asset NULL");
                        result(null, (int)AssetBundleStatus.AssetNull);
                    }
                }
                else
                {
                    UILogView.LogError("[DoGetAsset] Error " + assetName + " not found in AssetBundle");
                    result(null, (int)AssetBundleStatus.AssetNotFound);                    
                }
                // Runs after the result callback on every path that reaches it; with false the
                // asset already handed to the caller stays usable while the bundle is released,
                // and true also destroys the assets loaded from it.
                assetBundle.Unload(unloadsAllAssetsInIheBundle);
            }
            else
            {
                UILogView.LogError("[DoGetAsset] Error assetBundle NULL");
                result(null, (int)AssetBundleStatus.AssetBundleNull);                
            }
        }

    }

    /// <summary>
    /// Checks Unity's versioned bundle cache, unlike the fileName overload above.
    /// </summary>
    public bool IsCached(string bundleURL, int version)
    {
        return Caching.IsVersionCached(bundleURL, version);        
    }
    public void GetAssetBundle(string bundleURL, int version, Action<AssetBundle, int> result, float startProcess = 0, float endProcess = 1)
    {
        StartCoroutine(DoGetAssetBundle(bundleURL,version,result, startProcess, endProcess));
    }
    /// <summary>
    /// Follows the same download and timeout steps as DoGetAsset but raises no progress events and
    /// hands over the whole AssetBundle without unloading it, so releasing it is left to the
    /// caller.
    /// </summary>
    public IEnumerator DoGetAssetBundle(string bundleURL,int version,Action<AssetBundle, int> result, float startProcess = 0, float endProcess = 1)
    {        
        while (!Caching.ready)
        {
            yield return null;
        }
        using (WWW www = WWW.LoadFromCacheOrDownload(bundleURL,version))
        {
            float elapsedTime = 0;
            float lastProcess = 0;
            while (!www.isDone)
            {
                if (lastProcess == www.progress)
                    elapsedTime += Time.deltaTime;
                else
                {
                    elapsedTime = 0;
                    lastProcess = www.progress;
                }               
                if (elapsedTime >= timeOut)
                {
                    UILogView.LogError("[DoGetAsset] Error time out");
                    result(null, (int)AssetBundleStatus.TimeOut);
                    yield break;
                }
                yield return null;
            }
            if (!string.IsNullOrEmpty(www.error))
            {
                UILogView.LogError("[DoGetAssetBundle] Error " + www.error);

                // As in DoGetContent, only a host-resolution failure maps to NoInternet, and every
                // other error maps to UrlNotFound.
                if (www.error.Contains("Couldn't resolve host name"))
                {
                    result(null, (int)AssetBundleStatus.NoInternet);
                }
                else
                    result(null, (int)AssetBundleStatus.UrlNotFound);
                yield break;
            }
            if (www.isDone && www.assetBundle != null)
            {
                UILogView.Log("[DoGetAssetBundle] Done ");                
                result(www.assetBundle, (int)AssetBundleStatus.Done);
            }
            else
            {
                UILogView.LogError("[DoGetAssetBundle] Error  assetBundle NULL");
                result(null, (int)AssetBundleStatus.AssetBundleNull);
            }
        }

    }
}
