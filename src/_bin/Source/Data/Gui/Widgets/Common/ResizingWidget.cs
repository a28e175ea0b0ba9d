/*
 * Grows or shrinks the widget together with its slide animation. The base class moves the rect,
 * and this class changes the default rect's size by a vector chosen from the same state and
 * TimeFactor. The size the widget has when it is added to its parent is saved. Each anchor update
 * starts again from that saved size, so the size offset is never applied twice.
 */
using Common;



namespace Gui

{
	public class ResizingWidget : TranslocateWidget

	{

		// public constant for ResizingWidget

		public new const string TypeName = "resizing";



		#region Фиеьды



		[BindAttribute("size_shift")] private Geom2d.Vector _sizeShift = Geom2d.Vector.Empty;



		private Geom2d.Size _defaultSize = Geom2d.Size.Empty;



		#endregion



		#region Конструкторы



		public ResizingWidget()

		{

			if (GetType() == typeof(ResizingWidget)) Reset();

		} // ResizingWidget



		#endregion



		#region Свойства



		public Geom2d.Vector SizeShift { get { return _sizeShift; } set { if (_sizeShift != value) { _sizeShift = value; Invalidate(); } } }



		#endregion



		#region Protected методы

		//NOTE: Вызывается после добавления в класс родителя

		public override void OnAddedToParent()

		{

			base.OnAddedToParent();



			// Saved after the base call, so this is the size the parent gave. UpdateAnchorState
			// starts from this size each time.
			_defaultSize = mRect.Size;

		}



		public override void UpdateAnchorState()

		{

			// Restores the saved size first. Without this, _updateSize would add its offset again
			// on every anchor update.
			_defaultRect.Size = _defaultSize;



			_updateSize();



			base.UpdateAnchorState();

		}



		protected void _updateSize()

		{

			Geom2d.Vector size = _sizeShift;



			switch (State)

			{

				case TranslocateStates.Hided:

				{

					size = -_sizeShift;

					break;

				}



				case TranslocateStates.Hiding:

				{

					size = -_sizeShift * TimeFactor;

					break;

				}



				case TranslocateStates.Showed:

				{

					size = Geom2d.Vector.Empty;

					break;

				}



				case TranslocateStates.Showing:

				{

					size = -_sizeShift * (1.0f - TimeFactor);

					break;

				}

			}



			// Example: a default size of 100x50 with a shift of (20,10) gives 90x45 while Hiding
			// at TimeFactor 0.5, 80x40 when Hided, and 100x50 when Showed.
			_defaultRect.Size = new Geom2d.Size(_defaultRect.Size.Width + size.X, _defaultRect.Size.Height + size.Y);

		}

		#endregion

	} //ResizingWidget

}
