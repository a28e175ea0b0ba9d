/*
 * Routes button, slider and checkbox events to the SoundManager and MusicManager singletons, and
 * reports each outcome through ShowStatus into the "status" text. OnActivate first copies the
 * managers' current volumes and mutes into the sliders and checkboxes, so the controls start from
 * the live values. A one-shot sound hands the sound manager a completion callback that reports
 * back through OnSoundFinished. That report is gated by mActive, so it is skipped once the form
 * has been deactivated. Every bound widget is null-checked, so a layout missing any of them still
 * works for the rest.
 */
using System;

using Audio;

namespace Gui
{
	/// <summary>
	/// Debug form for the sound and the music: plays the sound whose id is typed in "sound_edit" once (telling
	/// when it has finished) or looped, plays the sound named by a button "sound_" + id, plays and stops the
	/// music typed in "music_edit", and sets the sound and music volumes (sliders) and mutes (checkboxes) of
	/// the SoundManager and the MusicManager; "status" tells what happened.
	/// </summary>
	public class TestAudioForm : MoveForm
	{
		public new const string TypeName = "TestAudioForm";

		/// <summary>
		/// A button whose name starts with this prefix plays the sound named by the rest of its
		/// name, e.g. "sound_click" plays "click".
		/// </summary>
		protected const string SoundPrefix = "sound_";

		[BindWidget("sound_edit")]
		protected EditWidget mSoundEdit;
		[BindWidget("music_edit")]
		protected EditWidget mMusicEdit;
		[BindWidget("sound_volume")]
		protected SliderWidget mSoundVolume;
		[BindWidget("music_volume")]
		protected SliderWidget mMusicVolume;
		[BindWidget("sound_mute")]
		protected CheckboxWidget mSoundMute;
		[BindWidget("music_mute")]
		protected CheckboxWidget mMusicMute;
		[BindWidget("status")]
		protected RichTextWidget mStatus;

		/// <summary>
		/// Set in OnActivate and cleared in OnDeactivate; it lets a finish callback that arrives
		/// while the form is inactive leave the status untouched.
		/// </summary>
		protected bool mActive = false;

		public TestAudioForm()
		{
			// Reset is called here only when the object is exactly TestAudioForm; for a derived
			// type this call is skipped.
			if (GetType() == typeof(TestAudioForm))
				Reset();
		}

		public override string GetTypeName() { return TypeName; }
		public override Widget Copy(Widget theWidget) { base.Copy(theWidget); TestAudioForm aWidget = theWidget as TestAudioForm; if (aWidget != null) { } return this; }

		public override void Reset()
		{
			// Drops every widget reference and the active flag before the base reset.
			mSoundEdit = null;
			mMusicEdit = null;
			mSoundVolume = null;
			mMusicVolume = null;
			mSoundMute = null;
			mMusicMute = null;
			mStatus = null;
			mActive = false;
			base.Reset();
		}
		public override Widget Clone() { return new TestAudioForm().Copy(this); }

		public override void OnActivate()
		{
			base.OnActivate();
			mActive = true;

			if (mSoundVolume != null)
				mSoundVolume.Value = SoundManager.Singleton.Volume;
			if (mMusicVolume != null)
				mMusicVolume.Value = MusicManager.Singleton.Volume;
			if (mSoundMute != null)
				mSoundMute.Checked = SoundManager.Singleton.Mute;
			if (mMusicMute != null)
				mMusicMute.Checked = MusicManager.Singleton.Mute;
			ShowStatus(MusicManager.Singleton.IsPlaying ? "music is playing" : "music is stopped");
		}

		public override void OnDeactivate()
		{
			mActive = false;
			base.OnDeactivate();
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			// Only clicks act here; other button events go to the base handler alone.
			if (theEvent != ButtonEvent.Click)
				return;

			if (theButton.Name == "close_button")
			{
				Manager.Singleton.DeactivateForm(Name);
			}
			else if (theButton.Name == "play_sound_button")
			{
				PlaySound(EditText(mSoundEdit), false);
			}
			else if (theButton.Name == "loop_sound_button")
			{
				PlaySound(EditText(mSoundEdit), true);
			}
			else if (theButton.Name == "play_music_button")
			{
				string anId = EditText(mMusicEdit);
				// Play's result tells a known music id from an unknown one, and the status says
				// which.
				bool aPlayed = MusicManager.Singleton.Play(anId);
				ShowStatus(aPlayed ? string.Format("music \"{0}\" is playing", anId) : string.Format("no music \"{0}\"", anId));
			}
			else if (theButton.Name == "stop_music_button")
			{
				// Stop's result tells whether music was actually playing.
				bool aStopped = MusicManager.Singleton.Stop();
				ShowStatus(aStopped ? "music stopped" : "no music was playing");
			}
			else if (theButton.Name.StartsWith(SoundPrefix))
			{
				// The prefix branch comes last, so only names not matched above reach it; a button
				// named exactly "sound_" passes an empty id and ends in "no sound id".
				PlaySound(theButton.Name.Substring(SoundPrefix.Length), false);
			}
		}

		public override void OnSliderEvent(SliderWidget theSlider, SliderEvent theEvent, object theParam)
		{
			base.OnSliderEvent(theSlider, theEvent, theParam);

			if (theEvent != SliderEvent.Change)
				return;

			// Sliders are matched by reference to the bound fields, so any other slider changes
			// nothing.
			if (theSlider == mSoundVolume)
			{
				SoundManager.Singleton.Volume = theSlider.Value;
				// The percentage is read back from the manager, not the slider, so it shows the
				// value the manager kept; e.g. 0.456 gives 45.6, rounded to "sound volume 46%".
				ShowStatus(string.Format("sound volume {0}%", Math.Round(SoundManager.Singleton.Volume * 100)));
			}
			else if (theSlider == mMusicVolume)
			{
				MusicManager.Singleton.Volume = theSlider.Value;
				ShowStatus(string.Format("music volume {0}%", Math.Round(MusicManager.Singleton.Volume * 100)));
			}
		}

		public override void OnCheckboxEvent(CheckboxWidget theButton, CheckboxEvent theEvent)
		{
			base.OnCheckboxEvent(theButton, theEvent);

			if (theEvent != CheckboxEvent.Changed)
				return;

			if (theButton == mSoundMute)
			{
				SoundManager.Singleton.Mute = theButton.Checked;
				ShowStatus(theButton.Checked ? "sound muted" : "sound on");
			}
			else if (theButton == mMusicMute)
			{
				MusicManager.Singleton.Mute = theButton.Checked;
				ShowStatus(theButton.Checked ? "music muted" : "music on");
			}
		}

		/// Plays the sound once (telling when it has finished) or looped.
		protected void PlaySound(string theId, bool theLoop)
		{
			// An empty edit box, a missing edit widget or an empty button suffix all stop here,
			// before the manager is called.
			if (string.IsNullOrEmpty(theId))
			{
				ShowStatus("no sound id");
				return;
			}
			// A looped play gets no finish callback; a one-shot passes a lambda that captures
			// theId, so the finish message names its own sound.
			bool aPlayed = theLoop
				? SoundManager.Singleton.PlaySound(theId)
				: SoundManager.Singleton.PlaySound(theId, () => OnSoundFinished(theId));
			if (!aPlayed)
				ShowStatus(string.Format("no sound \"{0}\"", theId));
			else
				ShowStatus(string.Format("sound \"{0}\" is playing{1}", theId, theLoop ? " (looped)" : string.Empty));
		}

		protected void OnSoundFinished(string theId)
		{
			if (mActive)
				ShowStatus(string.Format("sound \"{0}\" finished", theId));
		}

		protected static string EditText(EditWidget theEdit)
		{
			// A missing edit widget gives an empty id, and the text is trimmed, so " 12 " plays
			// "12". The music button passes such an empty id straight to Play.
			return theEdit == null ? string.Empty : theEdit.Text.Trim();
		}

		protected void ShowStatus(string theText)
		{
			if (mStatus != null)
				mStatus.Text = theText;
		}
	}
}
