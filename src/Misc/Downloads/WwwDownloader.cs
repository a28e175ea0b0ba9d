using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Downloads images from the web (GameCore.getWwwLoader): an absolute URL as it is, a relative one (such as
/// "itemmall/awards/award_601.png") from the game's web canvas (GameCore.gameCanvas). Each image is downloaded once
/// and kept; callers that ask while it is on its way get it when it arrives. A failed download is logged and its
/// callers are not called, so that what they show stays as it was.
/// </summary>
public class WwwDownloader
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(WwwDownloader));

    private readonly Dictionary<string, Graphics.Image> _images = new Dictionary<string, Graphics.Image>();
    private readonly Dictionary<string, List<Action<Graphics.Image>>> _waiting = new Dictionary<string, List<Action<Graphics.Image>>>();

    public void downloadImage(string url, Action<Graphics.Image> callback)
    {
        if (string.IsNullOrEmpty(url))
        {
            _log.Error("downloadImage: no url");
            return;
        }

        string fullUrl = (url.StartsWith("http://") || url.StartsWith("https://")) ? url : GameCore.gameCanvas + url;

        Graphics.Image image;
        if (_images.TryGetValue(fullUrl, out image))
        {
            if (callback != null)
            {
                callback(image);
            }
            return;
        }

        List<Action<Graphics.Image>> callbacks;
        if (_waiting.TryGetValue(fullUrl, out callbacks))
        {
            callbacks.Add(callback);
            return;
        }

        if (GameCore.instance == null)
        {
            _log.Error("downloadImage: no GameCore to download {0}", fullUrl);
            return;
        }
        _waiting[fullUrl] = new List<Action<Graphics.Image>> { callback };
        GameCore.instance.StartCoroutine(_downloadEnumerator(fullUrl));
    }

    private IEnumerator _downloadEnumerator(string url)
    {
        _log.Info("Download image {0}", url);
        WWW www = new WWW(url);
        yield return www;

        List<Action<Graphics.Image>> callbacks = _waiting[url];
        _waiting.Remove(url);

        if (!string.IsNullOrEmpty(www.error))
        {
            _log.Warn("Download image {0} failed: {1}", url, www.error);
            yield break;
        }

        Graphics.Image image = new Graphics.Image(www.texture);
        _images[url] = image;
        foreach (Action<Graphics.Image> callback in callbacks)
        {
            if (callback != null)
            {
                callback(image);
            }
        }
    }
}
