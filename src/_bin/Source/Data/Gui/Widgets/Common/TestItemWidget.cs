using Common;



using Logic;




namespace Gui

{
	/// <summary>
	/// List item whose "back" frame image follows the item's state.
	/// </summary>
	public class TestItemWidget : ListViewItemWidget

	{

		// public constant for TestItemWidget

		public new const string TypeName = "test_item";



		#region Data



		protected FrameWidget mBackWidget;	// ССылка на задний фон



		#endregion



		#region Constructor



		public TestItemWidget()

		{

			if (GetType() == typeof(TestItemWidget))

			{

				Reset();

			}



		} //TestItemWidget



		#endregion



		#region Overrides



		public override string GetTypeName() { return TypeName; }



		public override Widget Copy( Widget theWidget )

		{

			base.Copy( theWidget );



			TestItemWidget aWidget = theWidget as TestItemWidget;

			if ( aWidget != null )

			{

			}

			return this;

		} //Copy



		public override Widget Clone() { return new TestItemWidget().Copy( this ); }



		public override void OnBindWidget( Widget theChild )

		{

			base.OnBindWidget( theChild );



			if ( theChild.Name == "back" )

			{

				// A child named "back" that is not a FrameWidget leaves this null, so no frame
				// switching happens.
				mBackWidget = theChild as FrameWidget;

				return;

			}

			

		} //OnBindWidget



		public override void OnUpdateState()

		{

			base.OnUpdateState();



			// The frame index is the numeric value of the current state, so the frame sheet must
			// be ordered the same way as the states.
			if ( mBackWidget != null )

			{

				// Изменить картинку в зависимости от текущего состояния.

				mBackWidget.ImageFrame = (uint)mState;

			} //if

			

		} //OnUpdateState



		#endregion



		#region Attributes



		//Here are attribute names that could be set from the GUI designer

		protected static readonly string[] mAttrNames = new string[] { "reserved" };



		/// <summary>

		/// Returns attribute index by their name (using a string table). Returns -1 if failed.

		/// </summary>

		public override int GetAttributeIndex( string theName)

		{ 

			// Local names are matched first. Anything else falls through to the base table.
			for ( int i = 0; i < mAttrNames.Length; i++ )

				if ( mAttrNames[i] == theName )

					return i;



			return base.GetAttributeIndex( theName );

		} //GetAttributeIndex



		/// <summary>

		/// Returns attribute name by it's index. Returns null if index is incorrect.

		/// </summary>

		/// <param name="theIndex"> index of attribute </param>

		public override string GetAttributeName( int theIndex )

		{

			// Indices 0 to COUNT-1 map into mAttrNames, so the array must list names in the same
			// order as TestItemWidgetAttributes.
			if ( theIndex >= 0 && theIndex < (int)TestItemWidgetAttributes.COUNT )

				return mAttrNames[theIndex];



			return base.GetAttributeName( theIndex );

		} //GetAttributeName



		/// <summary>

		/// Returns total attribute count.

		/// </summary>

		public override int GetAttrubuteCount() { return (int)TestItemWidgetAttributes.COUNT; }



		/// <summary>

		/// Sets new value to attribute by it's index. Returns true if value is accepted.

		/// </summary>

		/// <param name="theIndex"> index of attribute to set </param>

		/// <param name="theValue"> string value of attribute to set </param>

		public override bool SetAttribute( int theIndex, string theValue )

		{

			TestItemWidgetAttributes anAttribute = (TestItemWidgetAttributes)theIndex;

			switch ( anAttribute )

			{

				// Accepted but not stored. The value is dropped.
				case TestItemWidgetAttributes.RESERVED:

					return true;



				default:

					//Configuring TestItemWidget

					return base.SetAttribute( theIndex, theValue );

			} //switch

			

		} //SetAttribute



		/// <summary>

		/// Return value of attribute by the specified index (and place it in the theValue param). Returns true on success.

		/// </summary>

		/// <param name="theIndex"> index of attribute to return </param>

		/// <param name="theValue"> string value of attribute will be stored here </param>

		public override bool GetAttribute( int theIndex, ref string theValue )

		{

			TestItemWidgetAttributes anAttribute = (TestItemWidgetAttributes)theIndex;

			switch ( anAttribute )

			{

				// Reports success without writing theValue, so the caller's string comes back
				// unchanged.
				case TestItemWidgetAttributes.RESERVED:

					return true;

				

				default:

					return base.GetAttribute(theIndex, ref theValue);

			} //switch

		} //GetAttribute





		/// <summary>

		/// Is check mode attribute equal default value

		/// </summary>

		public override bool IsDefaultAttribute(int _index)

		{

			TestItemWidgetAttributes attribute = (TestItemWidgetAttributes)_index;

			switch (attribute)

			{

				case TestItemWidgetAttributes.RESERVED:

				{

					// Never reported as default.
					return false;

				}

				default:

				{

					return base.IsDefaultAttribute(_index);

				}

			} //switch

		} //IsDefaultAttribute

		#endregion



	} //TestItemWidget

}
