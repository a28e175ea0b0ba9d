/*
 * Plays one looping background track at a time on a hidden GameObject that carries an AudioSource
 * and an AudioComponent; Play creates that object and Stop destroys it. The shared Singleton keeps
 * the volume and mute values between tracks. Play applies them to each new source, and the Volume
 * and Mute setters push later changes into the source only while IsPlaying is true. Mute also
 * follows the MUSIC_MUTE game option through a GameSettings subscription made in the constructor.
 */
using System;

using UnityEngine;

namespace Audio
{
    ////////////////////////////////////////////////////////////////////
    // implements background music playback within the game
    ////////////////////////////////////////////////////////////////////
    public class MusicManager
    {
        ////////////////////////////////////////////////////////////////////
        // protected
        ////////////////////////////////////////////////////////////////////
        protected GameObject mMusicObject = null;
        /// <summary>
        /// Kept even while nothing plays; Play copies it onto each new source right after starting
        /// it.
        /// </summary>
        protected bool mMute = false;
        /// <summary>
        /// Global music level in 0..1, multiplied by each track's own base volume when applied to a
        /// source.
        /// </summary>
        protected float mVolume = 1.0f;

        ////////////////////////////////////////////////////////////////////
        // protected creation
        ////////////////////////////////////////////////////////////////////
        protected MusicManager()
        {
            // Subscribing before reading the option means the instance starts with the saved mute
            // state and then follows every later change.
            GameSettings.SubscribeOnOptionChange(OnMuteChanged);
            Mute = GameSettings.GetBoolOption(GameSettings.Options.MUSIC_MUTE);
        }

        ////////////////////////////////////////////////////////////////////
        // singleton
        ////////////////////////////////////////////////////////////////////
        public static readonly MusicManager Singleton = new MusicManager();

        ////////////////////////////////////////////////////////////////////
        // properties
        ////////////////////////////////////////////////////////////////////
        public float Volume
        {
            get { return mVolume; }
            set
            {
                // Clamps to 0..1, e.g. 1.5 becomes 1 and -0.2 becomes 0; the stored value is kept
                // even when no track plays.
                mVolume = Math.Max(Math.Min(1, value), 0);
                if (IsPlaying)
                {
                    // check base volume
                    AudioComponent audioComponent = mMusicObject.GetComponent<AudioComponent>();
                    if (audioComponent != null)
                    {
                        // The effective level is the global level times the track's base volume,
                        // e.g. 0.5 * 0.8 gives 0.4.
                        mMusicObject.audio.volume = mVolume * audioComponent.BaseVolume;
                    }
                    else
                    {
                        mMusicObject.audio.volume = mVolume;
                    }
                }
            }
        }

        public bool Mute
        {
            get { return mMute; }
            set
            {
                mMute = value;
                // With no playing track only the field changes, and the next Play applies it.
                if(IsPlaying)
                {
                    mMusicObject.audio.mute = value;
                }
            }
        }
        
        /// <summary>
        /// False both when no music object exists and when its source has stopped playing.
        /// </summary>
        public bool IsPlaying { get { return mMusicObject != null && mMusicObject.audio.isPlaying; } }
        
        ////////////////////////////////////////////////////////////////////
        // public
        ////////////////////////////////////////////////////////////////////
        public bool Play(string theId)
        {
            Sound sound = Gui.ResourceManager.Singleton.GetSound(theId);
            // An unknown id returns false and leaves the current track playing.
            if(sound == null)
            {
                return false;
            }
            
            // Only one music object exists at a time, so the previous one is stopped and destroyed
            // before the new one is built.
            Stop();
            
            // create object here
            mMusicObject = new GameObject("Music");
            // The object is hidden from the hierarchy and not saved with the scene.
            mMusicObject.hideFlags = HideFlags.HideAndDontSave;
            mMusicObject.transform.position = Vector4.zero;
            mMusicObject.AddComponent<AudioSource>();
            mMusicObject.AddComponent<AudioComponent>();
            
            AudioComponent audioComponent = mMusicObject.GetComponent<AudioComponent>();
            // Lets the manager detach its handler when the component reports Destroy.
            audioComponent.Listner += OnAudioComponentEvent;
            audioComponent.ResourceId = theId;
            audioComponent.AutoUpload = sound.AutoUpload;
            audioComponent.BaseVolume = sound.Volume;
                        
            mMusicObject.audio.playOnAwake = false;
            // Sound converts to its AudioClip through its implicit operator.
            mMusicObject.audio.clip = sound;
            mMusicObject.audio.volume = mVolume * sound.Volume;
            mMusicObject.audio.loop = true;
            mMusicObject.audio.Play();
            // Mute is applied from the stored flag right after playback starts.
            mMusicObject.audio.mute = mMute;
            
            return true;
        }
        
        public bool Stop()
        {
            // Returns false when nothing was started or the track was already stopped.
            if(mMusicObject == null)
            {
                return false;
            }
            
            // stop object there
            if(mMusicObject.audio != null && mMusicObject.audio.isPlaying)
            {
                mMusicObject.audio.Stop();
            }
            
            // delete object here
            UnityEngine.Object.Destroy(mMusicObject);
            // Clearing the field makes IsPlaying false, so the Volume and Mute setters stop
            // touching a source.
            mMusicObject = null;
            
            return true;
        }
        
        ////////////////////////////////////////////////////////////////////
        // protected on event
        ////////////////////////////////////////////////////////////////////
        protected void OnAudioComponentEvent(AudioComponent theComponent, AudioComponentEvent theEvent)
        {
            // Only Destroy is handled; the handler removes itself so the destroyed component keeps
            // no reference to the manager.
            if(theEvent == AudioComponentEvent.Destroy)
            {
                theComponent.Listner -= OnAudioComponentEvent;
            }
        }

        ////////////////////////////////////////////////////////////////////
        // game setting on event
        ////////////////////////////////////////////////////////////////////
        private void OnMuteChanged(GameSettings.Options optionName, object newValue)
        {
            // Every option change arrives here, so other options are ignored; newValue must be a
            // boxed bool, or the cast throws.
            if (optionName == GameSettings.Options.MUSIC_MUTE)
            {
                Mute = (bool)newValue;
            }
        }
    }
}
