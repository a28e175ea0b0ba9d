using Geom2d;
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// The state of the single touch that GuiSystem follows from its start to its end: where and how it began,
	/// how long it has lasted and whether it has moved beyond the click tolerance. Starting (IsEmpty = false) or
	/// ending (IsEmpty = true) a touch resets its time and its moved flag.
	/// </summary>
	public class TouchInfo
	{
		private bool mIsEmpty = true;

		/// No touch is followed.
		public bool IsEmpty
		{
			get { return mIsEmpty; }
			set
			{
				mIsEmpty = value;
				Time = 0f;
				IsMoved = false;
			}
		}

		/// Where the touch began, in GUI coordinates.
		public Vector BeginPosition { get; set; }

		/// The touch as it was when it began.
		public Touch TouchBegin { get; set; }

		/// Seconds since the touch began.
		public float Time { get; set; }

		/// Whether the touch has moved beyond the click tolerance (then it scrolls rather than clicks).
		public bool IsMoved { get; set; }
	}
}
