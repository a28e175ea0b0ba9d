/*
 * Maps the form's controls onto one ParticleEmitterWidget: the edit box to PrefabName, the
 * checkbox to Loop, and the slider's fraction to LifeTime in seconds. OnActivate seeds those
 * controls from the emitter. The start button pushes a changed prefab name to the emitter before
 * StartEffectEx. Status text comes from the emitter's own Start, Stop and Release events rather
 * than from the buttons, except when a start fails. OnUpdate polls ParticleCount every frame, and
 * on deactivation the effect is released before the listener is removed.
 */
using System;

namespace Gui
{
	/// <summary>
	/// Debug form for the particle emitter widget: "emitter" plays the prefab typed in "prefab_edit" (or its
	/// layout's prefab), looped ("loop_checkbox") or for the life time set by the "life_time" slider (up to
	/// MaxLifeTime seconds); the buttons start, stop and release the effect; "status" shows the emitter's events
	/// and "count" its live particle count.
	/// </summary>
	public class TestParticleEmitterForm : MoveForm
	{
		public new const string TypeName = "TestParticleEmitterForm";

		/// <summary>
		/// The slider's full range maps to 0 up to this many seconds.
		/// </summary>
		protected const float MaxLifeTime = 5.0f;

		[BindWidget("emitter")]
		protected ParticleEmitterWidget mEmitter;
		[BindWidget("prefab_edit")]
		protected EditWidget mPrefabEdit;
		[BindWidget("loop_checkbox")]
		protected CheckboxWidget mLoopCheckbox;
		[BindWidget("life_time")]
		protected SliderWidget mLifeTime;
		[BindWidget("life_time_text")]
		protected RichTextWidget mLifeTimeText;
		[BindWidget("status")]
		protected RichTextWidget mStatus;
		[BindWidget("count")]
		protected RichTextWidget mCount;

		/// <summary>
		/// Starts at -1, which differs from any count including 0, so the first OnUpdate always
		/// writes the text.
		/// </summary>
		protected int mShownCount = -1;

		public TestParticleEmitterForm()
		{
			if (GetType() == typeof(TestParticleEmitterForm))
				Reset();
		}

		public override string GetTypeName() { return TypeName; }
		public override Widget Copy(Widget theWidget) { base.Copy(theWidget); TestParticleEmitterForm aWidget = theWidget as TestParticleEmitterForm; if (aWidget != null) { } return this; }

		public override void Reset()
		{
			mEmitter = null;
			mPrefabEdit = null;
			mLoopCheckbox = null;
			mLifeTime = null;
			mLifeTimeText = null;
			mStatus = null;
			mCount = null;
			mShownCount = -1;
			base.Reset();
		}
		public override Widget Clone() { return new TestParticleEmitterForm().Copy(this); }

		public override void OnBindWidget(Widget theChild)
		{
			if (theChild is ParticleEmitterWidget)
			{
				ParticleEmitterWidget anEmitter = theChild as ParticleEmitterWidget;
				anEmitter.Listener += OnEmitterEvent;
			}

			base.OnBindWidget(theChild);
		}

		public override void OnActivate()
		{
			base.OnActivate();

			if (mEmitter == null)
				return;
			if (mPrefabEdit != null)
				mPrefabEdit.Text = mEmitter.PrefabName;
			if (mLoopCheckbox != null)
				mLoopCheckbox.Checked = mEmitter.Loop;
			if (mLifeTime != null)
				mLifeTime.Value = Math.Min(1.0f, mEmitter.LifeTime / MaxLifeTime);
			ShowLifeTime();
			ShowStatus(mEmitter.isActive ? "running" : "stopped");
		}

		public override void OnDeactivate()
		{
			if (mEmitter != null)
			{
				// The effect is released while the listener is still attached.
				mEmitter.ReleaseEffect();
				mEmitter.Listener -= OnEmitterEvent;
			}
			base.OnDeactivate();
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);

			if (mEmitter == null || mCount == null)
				return;
			int aCount = mEmitter.ParticleCount;
			// The text is rewritten only when the count changes.
			if (aCount != mShownCount)
			{
				mShownCount = aCount;
				mCount.Text = string.Format("{0}", aCount);
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			if (theEvent != ButtonEvent.Click)
				return;

			if (theButton.Name == "close_button")
			{
				Manager.Singleton.DeactivateForm(Name);
				// Close is handled before the emitter check, so it works without an emitter.
				return;
			}
			if (mEmitter == null)
				return;

			if (theButton.Name == "start_button")
			{
				// The trimmed text is compared, so surrounding spaces alone don't reassign the
				// prefab; an empty edit box sets an empty prefab name.
				if (mPrefabEdit != null && mPrefabEdit.Text.Trim() != mEmitter.PrefabName)
					mEmitter.PrefabName = mPrefabEdit.Text.Trim();
				// Only failure is reported here; a successful start is reported through the Start
				// event.
				if (!mEmitter.StartEffectEx())
					ShowStatus(string.Format("cannot start \"{0}\"", mEmitter.PrefabName));
			}
			else if (theButton.Name == "stop_button")
			{
				mEmitter.StopEffect();
			}
			else if (theButton.Name == "release_button")
			{
				mEmitter.ReleaseEffect();
			}
		}

		public override void OnCheckboxEvent(CheckboxWidget theButton, CheckboxEvent theEvent)
		{
			base.OnCheckboxEvent(theButton, theEvent);

			if (theEvent == CheckboxEvent.Changed && theButton == mLoopCheckbox && mEmitter != null)
				mEmitter.Loop = theButton.Checked;
		}

		public override void OnSliderEvent(SliderWidget theSlider, SliderEvent theEvent, object theParam)
		{
			base.OnSliderEvent(theSlider, theEvent, theParam);

			if (theEvent == SliderEvent.Change && theSlider == mLifeTime && mEmitter != null)
			{
				// The fraction becomes seconds, e.g. 0.3 × 5 = 1.5 s, which ShowLifeTime displays
				// as "1.5 s".
				mEmitter.LifeTime = theSlider.Value * MaxLifeTime;
				ShowLifeTime();
			}
		}

		protected void OnEmitterEvent(ParticleEmitterWidget theWidget, ParticleEmitterEvent theEvent)
		{
			switch (theEvent)
			{
				case ParticleEmitterEvent.Start:
					// One decimal place, e.g. a life time of 1.5 gives "running for 1.5 s".
					ShowStatus(theWidget.Loop ? "running (looped)" : string.Format("running for {0:0.0} s", theWidget.LifeTime));
					break;
				case ParticleEmitterEvent.Stop:
					ShowStatus("stopped");
					break;
				case ParticleEmitterEvent.Release:
					ShowStatus("released");
					break;
			}
		}

		protected void ShowLifeTime()
		{
			if (mLifeTimeText != null && mEmitter != null)
				mLifeTimeText.Text = string.Format("{0:0.0} s", mEmitter.LifeTime);
		}

		protected void ShowStatus(string theText)
		{
			if (mStatus != null)
				mStatus.Text = theText;
		}
	}
}
