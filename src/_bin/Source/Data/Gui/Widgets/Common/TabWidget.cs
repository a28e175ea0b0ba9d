/*
 * A tab button that holds a close button from the same parent, found by name. The close button
 * moves with the tab's pressed offset. The button is looked up when the tab is added to its
 * parent. It is looked up again on state updates whenever the configured name and the held button
 * no longer match.
 */
using Common;





namespace Gui

{
	public class TabWidget : AnimatedButtonWidget

	{

		// public constant for TabWidget

		public new const string TypeName = "tab";

		#region Data

		protected Widget mCloseButton= null;

		/// <summary>
		/// The name of a sibling widget. It is looked up through Parent.FindWidget, so the tab must
		/// already have a parent.
		/// </summary>
		[BindAttribute("close_button")] protected string mCloseButtonName= string.Empty;

		#endregion

		#region Constructor

		public TabWidget()

		{

			if ( GetType() == typeof( TabWidget ) ) Reset();

		} //TabWidget


		#endregion

		#region Properties

		public Widget CloseButton { get { return mCloseButton; } set { mCloseButton = value; } }

		#endregion

		

		#region Override Widget

		public override string GetTypeName() { return TypeName; }

		

		public override Widget Copy( Widget theWidget )

		{

			base.Copy( theWidget );

			TabWidget aWidget= theWidget as TabWidget;

			if ( aWidget != null )

			{

			} //if

			return this;

		} //Copy


		public override void Reset()

		{

			base.Reset();

			mCloseButton= null;

			mCloseButtonName = string.Empty;

		} //Reset


		public override Widget Clone()

		{

			return new TabWidget().Copy( this );

		} //Clone


		public override void OnAddedToParent()

		{

			base.OnAddedToParent();

			// Parent must be set here. If no widget has that name, mCloseButton ends up null and
			// the offset logic is skipped.
			mCloseButton = Parent.FindWidget( mCloseButtonName );

		} //OnAddedToParent

		


		public override void OnUpdateState()

 		{

			// update CloseButton's position

			if ( mCloseButton!=null )

			{

				// A change of state is found by comparing GetState() with mState. The offset is
				// added on entering Pressed and subtracted on leaving it, so the close button
				// returns to where it was.
				ButtonState aState = GetState();

				if (aState == ButtonState.Pressed && mState != ButtonState.Pressed)

				{

					// pressed set

					mCloseButton.Position += mPressOffset;				

				}

				if (aState != ButtonState.Pressed && mState == ButtonState.Pressed)

				{

					// pressed release

					mCloseButton.Position -= mPressOffset;				

				}

			}

			base.OnUpdateState();



			// Поиск близайших виджетов.

			if ( ( mCloseButton == null && mCloseButtonName.Length != 0 ) || 

				( mCloseButton != null && mCloseButtonName != mCloseButton.Name ) )

			{ 

				// Looks the button up again when a name is set but no button is held, or when the
				// held button's name differs. An empty name with no button triggers no lookup.
				mCloseButton = Parent.FindWidget( mCloseButtonName );

			} //if

		} //OnUpdateState


		#endregion

	} //TabWidget

}
