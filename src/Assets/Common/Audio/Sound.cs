/*
 * Wraps an AudioClip with a per-resource base volume, clamped to 0..1, and an auto-upload flag.
 * Copy and Clone carry these three values into another instance. The implicit conversion lets a
 * Sound be assigned wherever an AudioClip is expected and gives null for a null Sound.
 */
using System;

using UnityEngine;

namespace Audio
{
    ////////////////////////////////////////////////////////////////////
    // implements sound object
    // should be cloned to be altered to specific
    ////////////////////////////////////////////////////////////////////
    public class Sound
    {
        ////////////////////////////////////////////////////////////////////
        // protected
        ////////////////////////////////////////////////////////////////////
        protected AudioClip mAudioClip = null;
        protected float mVolume = 1.0f;
        protected bool mAutoUpload = false;

        ////////////////////////////////////////////////////////////////////
        // public creation
        ////////////////////////////////////////////////////////////////////
        public Sound()
        {
            // Reset sets the same defaults as the field initialisers, so both constructors start
            // from a known state.
            Reset();
        }
        public Sound(AudioClip theAudioClip)
        {
            Reset();
            mAudioClip = theAudioClip;
        }
        
        ////////////////////////////////////////////////////////////////////
        // properties
        ////////////////////////////////////////////////////////////////////
        public AudioClip AudioClip { get { return mAudioClip; } }
        /// <summary>
        /// Clamps to 0..1, e.g. 2 becomes 1 and -1 becomes 0.
        /// </summary>
        public float Volume { get { return mVolume; } set { mVolume = Math.Max(Math.Min(1, value), 0); } }
        public bool AutoUpload { get { return mAutoUpload; } set { mAutoUpload = value; } }
        /// <summary>
        /// True once a clip is set; the parameterless constructor leaves it false.
        /// </summary>
        public bool IsValid { get { return mAudioClip != null; } }
        
        ////////////////////////////////////////////////////////////////////
        // public
        ////////////////////////////////////////////////////////////////////
        public void Reset()
        {
            mAudioClip = null;
            mVolume = 1.0f;
            mAutoUpload = false;
        }
        public Sound Copy(Sound theSound)
        {
            // A null source resets this instance to defaults instead of throwing.
            if(theSound == null)
            {
                Reset();
                return this;
            }
            
            // Copies the clip reference, so both instances share one AudioClip object.
            mAudioClip = theSound.mAudioClip;
            mVolume = theSound.mVolume;
            mAutoUpload = theSound.mAutoUpload;
            // Returns this so that calls can be chained, as Clone does.
            return this;
        }
        public Sound Clone()
        {
            // The new instance gets this one's clip, volume and flag and can be changed without
            // affecting this one.
            return new Sound().Copy(this);
        }
        
        ////////////////////////////////////////////////////////////////////
        // Operators
        ////////////////////////////////////////////////////////////////////
        public static implicit operator AudioClip(Sound theSound) { return theSound == null ? null : theSound.mAudioClip; }
    };
}
