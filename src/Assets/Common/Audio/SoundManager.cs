/*
 * Plays one-shot and looping sound effects, each on its own hidden GameObject carrying an
 * AudioSource and an AudioComponent. Every started source is kept in mSources so that global
 * volume and mute changes reach all of them. A source leaves the list when its AudioComponent
 * reports Destroy, which follows the destruction scheduled one clip length after Play. Mute also
 * follows the SOUND_MUTE game option, and the one shared instance is Singleton.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Audio
{
    ////////////////////////////////////////////////////////////////////
    // implements sound playback within the game
    ////////////////////////////////////////////////////////////////////
    public class SoundManager
    {
        ////////////////////////////////////////////////////////////////////
        // protected
        ////////////////////////////////////////////////////////////////////
        protected LinkedList<AudioSource> mSources = new LinkedList<AudioSource>();
        /// <summary>
        /// Stored value that PlaySound applies to each new source.
        /// </summary>
        protected bool mMute = false;
        /// <summary>
        /// Global effect level in 0..1, multiplied by each source's base volume.
        /// </summary>
        protected float mVolume = 1.0f;
        

        ////////////////////////////////////////////////////////////////////
        // protected creation
        ////////////////////////////////////////////////////////////////////
        protected SoundManager()
        {
            // Subscribing before reading the option gives the saved mute state at start and then
            // follows every later change.
            GameSettings.SubscribeOnOptionChange(_onMuteChanged);
            Mute = GameSettings.GetBoolOption(GameSettings.Options.SOUND_MUTE);
        }

        ////////////////////////////////////////////////////////////////////
        // singleton
        ////////////////////////////////////////////////////////////////////
        public static readonly SoundManager Singleton = new SoundManager();

        ////////////////////////////////////////////////////////////////////
        // properties
        ////////////////////////////////////////////////////////////////////
        public float Volume
        {
            get { return mVolume; }
            set
            {
                // Clamps to 0..1 and skips the per-source loop when the value is unchanged, e.g.
                // setting 0.7 twice updates the sources once.
                float volume = Math.Max(Math.Min(1, value), 0);
                if(mVolume != volume)
                {
                    SetVolume(volume);
                }
            }
        }
        
        public bool Mute
        {
            get { return mMute; }
            set
            {
                // An unchanged value does not walk the source list.
                if(mMute != value)
                {
                    SetMute(value);
                }
            }
        }

        ////////////////////////////////////////////////////////////////////
        // public
        ////////////////////////////////////////////////////////////////////
        public void SetMute(bool theMute)
        {
            // Unlike the Mute setter, this runs the loop even when the value is the same.
            mMute = theMute;
            for(LinkedListNode<AudioSource> p = mSources.First; p != null; p = p.Next)
            {
                p.Value.mute = theMute;
            }
        }

        /// <summary>
        /// Does not clamp; only the Volume setter limits input to 0..1.
        /// </summary>
        public void SetVolume(float theVolume)
        {
            // update global value
            mVolume = theVolume;
            // cascade to each source
            foreach(AudioSource source in mSources)
            {
                // volume depends of both base volume of the resource and global one
                AudioComponent audioComponent = source.GetComponent<AudioComponent>();
                if (audioComponent != null)
                {
                    // Each source keeps its own base level, e.g. base 0.5 with global 0.6 gives
                    // 0.3.
                    source.volume = audioComponent.BaseVolume * theVolume;
                }
                else
                {
                    // Sources added through AddSource without an AudioComponent use the global
                    // level alone.
                    source.volume = theVolume;
                }
            }
        }

        public bool PlaySound(string theId)
        {
            // Without a finish callback the sound is set to loop.
            return PlaySound(theId, true, null);
        }

        public bool PlaySound(string theId, System.Action onFinshPlayCallback)
        {
            // With a finish callback the sound plays once.
            return PlaySound(theId, false, onFinshPlayCallback);
        }
        
        public bool PlaySound(string theId, bool isLoop, System.Action onFinshPlayCallback)
        {
            Sound sound = Gui.ResourceManager.Singleton.GetSound(theId);
            // An unknown id creates nothing and returns false.
            if(sound == null)
            {
                return false;
            }

            // create object here
            GameObject soundObject = new GameObject("Sound");
            soundObject.hideFlags = HideFlags.HideAndDontSave;
            soundObject.transform.position = Vector4.zero;
            soundObject.AddComponent<AudioSource>();
            soundObject.AddComponent<AudioComponent>();
            
            AudioComponent audioComponent = soundObject.GetComponent<AudioComponent>();
            // The handler removes this source from mSources when the component is destroyed.
            audioComponent.Listner += OnAudioComponentEvent;
            audioComponent.ResourceId = theId;
            audioComponent.AutoUpload = sound.AutoUpload;
            audioComponent.BaseVolume = sound.Volume;
            // The callback runs from the component's OnDestroy, that is, when the object is
            // destroyed.
            audioComponent.setFinshPlayCallback(onFinshPlayCallback);

            soundObject.audio.playOnAwake = false;
            // Sound converts to its AudioClip through its implicit operator.
            soundObject.audio.clip = sound;
            soundObject.audio.volume = mVolume * sound.Volume;
            soundObject.audio.loop = isLoop;
            soundObject.audio.Play();
            // Mute is applied from the stored flag right after playback starts.
            soundObject.audio.mute = mMute;
            // Destruction is scheduled after the clip length in seconds, e.g. a 2.5 s clip is
            // destroyed 2.5 s after this call; OnDestroy then unregisters the source and fires the
            // callback.
            UnityEngine.Object.Destroy(soundObject, sound.AudioClip.length);

            // The source is registered after setup; its volume and mute already came from mVolume
            // and mMute.
            AddSource(soundObject.audio);
            return true;
        }
        
        public void AddSource(AudioSource theAudioSource)
        {
            // Null sources are ignored.
            if(theAudioSource != null)
            {
                mSources.AddLast(theAudioSource);
            }
        }
        public void RemoveSource(AudioSource theAudioSource)
        {
            if(theAudioSource != null)
            {
                // Removes the first matching entry; a source that is not tracked leaves the list
                // unchanged.
                mSources.Remove(theAudioSource);
            }
        }

        ////////////////////////////////////////////////////////////////////
        // protected on event
        ////////////////////////////////////////////////////////////////////
        protected void OnAudioComponentEvent(AudioComponent theComponent, AudioComponentEvent theEvent)
        {
            if(theEvent == AudioComponentEvent.Destroy)
            {
                // Unsubscribing and removing here keep mSources free of sources whose objects are
                // gone.
                theComponent.Listner -= OnAudioComponentEvent;
                RemoveSource(theComponent.audio);
            }
        }
        
        ////////////////////////////////////////////////////////////////////
        // game setting on event
        ////////////////////////////////////////////////////////////////////
        private void _onMuteChanged(GameSettings.Options optionName, object newValue)
        {
            // Every option change arrives here, so other options are ignored; newValue must be a
            // boxed bool.
            if (optionName == GameSettings.Options.SOUND_MUTE)
            {
                Mute = (bool)newValue;
            }
        }
    }
}
