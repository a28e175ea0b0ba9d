using Geom2d;

namespace Gui
{
	/// <summary>
	/// A ButtonExWidget that keeps the size its layout gives it (its image is stretched over it rather than
	/// sizing it) and, while Pressed is set (a tab that is the active one), stays in the pressed state
	/// whatever the mouse does over it.
	/// </summary>
	public class FixedButtonExWidget : ButtonExWidget
	{
		public new const string TypeName = "fixed_button";

		public FixedButtonExWidget() : base()
		{
			if (GetType() == typeof(FixedButtonExWidget))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Clone()
		{
			return new FixedButtonExWidget().Copy(this);
		}

		/// The size set by the layout.
		public override Size GetActualSize()
		{
			return Size;
		}

		protected override ButtonState GetState()
		{
			if (mPressed && mWorldEnabled)
			{
				return ButtonState.Pressed;
			}
			return base.GetState();
		}
	}
}
