/*
 * Displays one loot item: its icon, name and description, in child widgets bound by the names
 * icon, name and desc. SetItem stores the item before formatting the text. The name and
 * description placeholders are resolved through OnContextParam, which passes the stored item to
 * ItemTooltipHelper.
 */
using Graphics;

using RPG;

using Common;

using System;



namespace Gui

{



	public class TutorialGiftWidget : CustomWidget

	{

		#region Constructor

		// public constant for TutorialGiftWidget

		public new const string TypeName = "TutorialGiftWidget";



		public TutorialGiftWidget()

		{

			if ( GetType() == typeof( TutorialGiftWidget ) ) Reset();

		} //TutorialGiftWidget

		#endregion



		#region Service Fields



		private static readonly string _itemImagesFolder = "textures/";



		#endregion



		#region Widget Bindings

		[BindWidgetAttribute("icon")]

		protected ImageWidget mIcon;



		[BindWidgetAttribute("desc")]

		protected RichTextWidget mItemDescription;



		[BindWidgetAttribute("name")]

		protected RichTextWidget mItemName;



		#endregion



		#region Data

		protected Loot.ItemDesc mItem;



		#endregion



		#region Overrides

		public override string GetTypeName() { return TypeName; }

		#endregion



		#region Public Methods



		public void SetItem(Loot.ItemDesc item)

		{

			// A null item is ignored, and whatever was shown before stays on screen.
			if (item != null)

			{

				mItem = item;

				// The image id is the folder plus the icon name up to its first dot. Example:
				// "sword.png" gives "textures/sword". An icon with no dot makes Substring throw.
				mIcon.ImageId = _itemImagesFolder + item.icon.Substring(0, item.icon.IndexOf("."));

				mItemName.Text = TextManager.Singleton.ParseAndFormat(item.name, OnContextParam);

				mItemDescription.Text = TextManager.Singleton.ParseAndFormat(item.textDescription, OnContextParam);

			}

		}



		#endregion



		#region Private Methods



		private void OnContextParam(string theName, ref string theValue, ref bool theResult)

		{

			ItemTooltipHelper.OnContextParam(mItem, null, null, null, true, theName, ref theValue, ref theResult);

		} // OnContextParam



		#endregion



	} //TutorialGiftWidget

}
