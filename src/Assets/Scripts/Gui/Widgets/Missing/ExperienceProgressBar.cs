namespace Gui
{
	/// <summary>
	/// The hero's experience bar: a progress bar filled by the part of the next level's experience reached. The
	/// texts inside it (its layout's richtext children) show the context parameters %level%, %experience% and
	/// %next_level_experience%.
	/// </summary>
	public class ExperienceProgressBar : ProgressWidget
	{
		public new const string TypeName = "experienceProgressBar";

		protected uint mExperience;
		protected uint mLevel;
		protected uint mNextLevelExperience;

		public ExperienceProgressBar() : base()
		{
			if (GetType() == typeof(ExperienceProgressBar))
			{
				Reset();
			}
		}

		public uint Experience
		{
			get { return mExperience; }
		}

		public uint Level
		{
			get { return mLevel; }
		}

		public uint NextLevelExperience
		{
			get { return mNextLevelExperience; }
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			ExperienceProgressBar aWidget = theWidget as ExperienceProgressBar;
			if (aWidget != null)
			{
				mExperience = aWidget.mExperience;
				mLevel = aWidget.mLevel;
				mNextLevelExperience = aWidget.mNextLevelExperience;
			}
			return this;
		}

		public override void Reset()
		{
			base.Reset();
			mExperience = 0;
			mLevel = 0;
			mNextLevelExperience = 0;
		}

		public override Widget Clone()
		{
			return new ExperienceProgressBar().Copy(this);
		}

		/// Shows the experience of the hero of the level against the experience the next level needs
		/// (a full bar when no next level is known).
		public void updateExperienceProgress(uint theExperience, uint theLevel, uint theNextLevelExperience)
		{
			mExperience = theExperience;
			mLevel = theLevel;
			mNextLevelExperience = theNextLevelExperience;
			SetValue(theNextLevelExperience > 0 ? (float)theExperience / theNextLevelExperience : 1.0f);
			ForEachChild(true, w =>
			{
				RichTextWidget aText = w as RichTextWidget;
				if (aText != null)
				{
					aText.Context = OnContextParam;
					aText.InvalidateText();
				}
			});
		}

		/// The experience of the bar as context parameters of the texts inside it.
		public void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			if (theResult)
			{
				return;
			}
			switch (theName)
			{
				case "level":
					theValue = mLevel.ToString();
					break;
				case "experience":
					theValue = mExperience.ToString();
					break;
				case "next_level_experience":
					theValue = mNextLevelExperience.ToString();
					break;
				default:
					return;
			}
			theResult = true;
		}
	}
}
