/*
 * Carries a played sound's resource id, base volume and auto-upload flag on its GameObject, and
 * reports Create and Destroy to a single listener delegate. On destruction it also runs a one-shot
 * finish callback and, when AutoUpload is set, asks the resource manager to upload the sound by
 * id.
 */
using System;

using UnityEngine;

public class AudioComponent : MonoBehaviour
{
    protected float mBaseVolume = 1.0f;
    protected string mResourceId = string.Empty;
    protected bool mAutoUpload = false;
    protected AudioComponentListener mListener = null;
    protected System.Action _onFinshPlayCallback = null;
    
    /// <summary>
    /// Clamps to 0..1, e.g. 1.2 becomes 1.
    /// </summary>
    public float BaseVolume { get { return mBaseVolume; } set { mBaseVolume = Math.Max(Math.Min(1, value), 0); } }
    public bool AutoUpload { get { return mAutoUpload; } set { mAutoUpload = value; } }
    public string ResourceId { get { return mResourceId; } set { mResourceId = value; } }
    public AudioComponentListener Listner { get { return mListener; } set { mListener = value; } }
    
    public void setFinshPlayCallback(System.Action onFinshPlayCallback)
    {
        _onFinshPlayCallback = onFinshPlayCallback;
    }

    void Awake()
    {
        // Awake runs inside AddComponent, before the managers attach their listener, so their
        // handlers never see Create.
        if(audio != null)
        {
            if(mListener != null)
            {
                mListener(this, AudioComponentEvent.Create);
            }
        }
    }
    
    void OnDestroy()
    {
        if(audio != null)
        {
            if(mListener != null)
            {
                mListener(this, AudioComponentEvent.Destroy);
            }
        }

        // Runs after the listener is notified and is then cleared, so it fires at most once.
        if (_onFinshPlayCallback != null)
        {
            _onFinshPlayCallback();
            _onFinshPlayCallback = null;
        }

        // The upload is keyed by ResourceId and happens last, after the listener and the callback.
        if (mAutoUpload)
        {
            Gui.ResourceManager.Singleton.UploadSound(mResourceId);
        }
    }
}
