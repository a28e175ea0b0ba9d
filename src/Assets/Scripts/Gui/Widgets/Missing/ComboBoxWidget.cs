/*
 * A RichTextWidget whose text is the selected item, drawn over a back image whose frame follows a
 * ButtonState. The items live in mItems as strings. The drop-down is a hidden child ListWidget
 * named "combobox_list": CreateList builds it on Reset and Copy, and FillList rebuilds its items
 * and size on each Open and on every item change while it is open. A mouse release over the
 * enabled box toggles Open and Close. A mouse-down on a list item goes through OnListEvent to
 * Select, which raises Changed, and then Close. Events reach the form first and then
 * ComboBoxListener.
 */
using System.Collections.Generic;
using Common;
using Geom2d;
using Graphics;
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// A combo box: shows the text of its selected item over its back image; a click opens its list of items
	/// below it (ComboBoxEvent.Opened), a press on an item selects it, shows its text, closes the list
	/// (ComboBoxEvent.Changed with the item's index, then Closed). The items come from "items" (separated by
	/// ';') or AddItem.
	/// </summary>
	public class ComboBoxWidget : RichTextWidget
	{
		public new const string TypeName = "combobox";

		protected string mBackImageId = string.Empty;
		protected Graphics.Image mBackImage = new Graphics.Image();
		[BindAttribute("list_item_size")]
		protected int mListItemSize = 0;
		[BindAttribute("list_item_indent")]
		protected RectIndent mListItemIndent = RectIndent.Empty;
		[BindAttribute("list_item_wordwrap")]
		protected bool mListItemWordWrap = false;
		/// Height of the opened list (0: all its items).
		[BindAttribute("list_height")]
		protected int mListHeight = 0;

		protected List<string> mItems = new List<string>();
		protected int mSelectedIndex = -1;
		protected bool mOpened = false;
		protected ListWidget mList;
		protected ButtonState mState = ButtonState.Normal;

		public ComboBoxWidget() : base()
		{
			if (GetType() == typeof(ComboBoxWidget))
			{
				Reset();
			}
		}

		public ComboBoxListener ComboBoxListener { get; set; }

		[BindAttribute("back_image")]
		public string BackImageId
		{
			get { return mBackImageId; }
			set
			{
				mBackImageId = value;
				// The image is looked up again and copied from the ResourceManager on every set.
				mBackImage.Copy(ResourceManager.Singleton.GetImage(mBackImageId));
				Invalidate();
			}
		}

		[BindAttribute("back_image_rows")]
		public uint BackImageRows
		{
			get { return mBackImage.Rows; }
			set { mBackImage.Rows = value; Invalidate(); }
		}

		[BindAttribute("back_image_cols")]
		public uint BackImageCols
		{
			get { return mBackImage.Cols; }
			set { mBackImage.Cols = value; Invalidate(); }
		}

		/// The items, separated by ';'.
		[BindAttribute("items")]
		public string Items
		{
			get { return string.Join(";", mItems.ToArray()); }
			set
			{
				// Clearing also drops the selection and the shown text. A null or empty string
				// leaves no items, while "a;;b" adds three items with an empty middle one.
				ClearItems();
				if (!string.IsNullOrEmpty(value))
				{
					foreach (string anItem in value.Split(';'))
					{
						AddItem(anItem);
					}
				}
			}
		}

		public int ItemCount
		{
			get { return mItems.Count; }
		}

		/// The index of the selected item (-1: none). Setting it shows that item and raises no event.
		public int SelectedIndex
		{
			get { return mSelectedIndex; }
			// Goes through Select without raising, so an index below -1 or at or beyond ItemCount
			// is ignored.
			set { Select(value, false); }
		}

		public bool IsOpened
		{
			get { return mOpened; }
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			ComboBoxWidget aWidget = theWidget as ComboBoxWidget;
			if (aWidget != null)
			{
				mBackImageId = aWidget.mBackImageId;
				mBackImage.Copy(aWidget.mBackImage);
				mListItemSize = aWidget.mListItemSize;
				mListItemIndent = aWidget.mListItemIndent;
				mListItemWordWrap = aWidget.mListItemWordWrap;
				mListHeight = aWidget.mListHeight;
				mItems = new List<string>(aWidget.mItems);
				mSelectedIndex = aWidget.mSelectedIndex;
				// Builds a fresh list for the copy; the copied items are only loaded into it when
				// the box is opened.
				CreateList();
			}
			return this;
		}

		public override void Reset()
		{
			base.Reset();
			mBackImageId = string.Empty;
			mBackImage.Reset();
			mListItemSize = 0;
			mListItemIndent = RectIndent.Empty;
			mListItemWordWrap = false;
			mListHeight = 0;
			mItems.Clear();
			mSelectedIndex = -1;
			mOpened = false;
			mState = ButtonState.Normal;
			// Clipping is off for the box; the opened list is placed below the box's own rect (y =
			// Height in FillList).
			mClip = false;
			TextHorzAlign = HorzAlign.left;
			TextVertAlign = VertAlign.center;
			ComboBoxListener = null;
			CreateList();
		}

		public override Widget Clone()
		{
			return new ComboBoxWidget().Copy(this);
		}

		//=======================================================================
		public void AddItem(string theText)
		{
			// Null is stored as an empty string. An open list is refilled at once so the new item
			// shows.
			mItems.Add(theText ?? string.Empty);
			if (mOpened)
			{
				FillList();
			}
		}

		public void ClearItems()
		{
			mItems.Clear();
			// Resets the selection without raising Changed.
			mSelectedIndex = -1;
			Text = string.Empty;
			if (mOpened)
			{
				FillList();
			}
		}

		public string GetItem(int theIndex)
		{
			return theIndex >= 0 && theIndex < mItems.Count ? mItems[theIndex] : string.Empty;
		}

		public void Open()
		{
			if (mOpened)
			{
				return;
			}
			// The flag is set first so GetState reports Pressed, and FillList runs before the list
			// is made visible so it already has its items and size.
			mOpened = true;
			FillList();
			mList.Visible = true;
			Invalidate();
			raiseComboBoxEvent(ComboBoxEvent.Opened, null);
		}

		public void Close()
		{
			if (!mOpened)
			{
				return;
			}
			mOpened = false;
			mList.Visible = false;
			Invalidate();
			raiseComboBoxEvent(ComboBoxEvent.Closed, null);
		}

		//=======================================================================
		public override void OnUpdateState()
		{
			mState = GetState();
			base.OnUpdateState();
		}

		public override void OnUpdateSequence()
		{
			if (mBackImage.IsValid)
			{
				// The frame index is the ButtonState value. An empty frame rect falls back to
				// frame 0, so a one-frame image shows in every state. The back image is pushed
				// before base.OnUpdateSequence, so the text is drawn over it.
				Geom2d.Rect aFrame = mBackImage.GetFrameRect((uint)mState);
				if (aFrame.Width == 0 || aFrame.Height == 0)
				{
					aFrame = mBackImage.GetFrameRect(0);
				}
				Sequencer.PushImage(mSequence, WorldRect, mBackImage, aFrame);
			}
			base.OnUpdateSequence();
		}

		public override void MouseEnter()
		{
			base.MouseEnter();
			Invalidate();
		}

		public override void MouseLeave()
		{
			base.MouseLeave();
			Invalidate();
		}

		public override void MouseButtonDown(KeyCode theKey, Vector thePos)
		{
			base.MouseButtonDown(theKey, thePos);
			Invalidate();
		}

		public override void MouseButtonUp(KeyCode theKey, Vector thePos)
		{
			base.MouseButtonUp(theKey, thePos);
			Invalidate();
			// Toggles only when the release happens over an enabled box; a release elsewhere just
			// redraws.
			if (mWorldEnabled && mIsMouseOver)
			{
				if (mOpened)
				{
					Close();
				}
				else
				{
					Open();
				}
			}
		}

		//=======================================================================
		protected ButtonState GetState()
		{
			if (!mWorldEnabled)
			{
				return ButtonState.Disable;
			}
			// An open box stays Pressed whatever the mouse does.
			if (mOpened || (mIsMouseDown && mIsMouseOver))
			{
				return ButtonState.Pressed;
			}
			if (mIsMouseOver)
			{
				return ButtonState.Active;
			}
			return ButtonState.Normal;
		}

		protected void CreateList()
		{
			if (mList != null)
			{
				// The listener is detached before removal so the old list can no longer call
				// OnListEvent.
				mList.Listener = null;
				RemoveChild(mList);
			}
			// Copy rebuilt the children from the source: the old list is one of them
			RemoveChilds(w => w is ListWidget && w.Name == "combobox_list", false);
			mList = new ListWidget();
			mList.Name = "combobox_list";
			mList.Visible = false;
			mList.Listener = OnListEvent;
			AddChild(mList);
		}

		protected void FillList()
		{
			// Each item gets the box's font, text colour and width, plus its index as Tag so
			// OnListEvent can map it back. Example: three items with list_item_size 20 give a
			// height of 60, and list_height 50 caps it at 50.
			mList.RemoveAllItems();
			int aHeight = 0;
			for (int i = 0; i < mItems.Count; ++i)
			{
				ListItemWidget anItem = mList.AddItem(mItems[i], false);
				anItem.FontId = FontId;
				anItem.TextColor = TextColor;
				anItem.TextIndent = mListItemIndent;
				anItem.WordWrap = mListItemWordWrap;
				anItem.Tag = i;
				if (i == mSelectedIndex)
				{
					mList.SelectedItem = anItem;
				}
				anItem.Width = Width;
				aHeight += mListItemSize > 0 ? mListItemSize : anItem.GetActualSize().height;
			}
			if (mListHeight > 0)
			{
				aHeight = System.Math.Min(aHeight, mListHeight);
			}
			// The list sits directly below the box with the same width.
			mList.Rect = new Geom2d.Rect(0, Height, Width, aHeight);
			mList.InvalidateLayout();
		}

		protected void OnListEvent(ListWidget theList, ListEvent theEvent, ListItemWidget theItem)
		{
			// Reacts only to a mouse-down on an item carrying an int Tag, which every item
			// FillList adds has.
			if (theEvent == ListEvent.ItemMouseDown && theItem != null && theItem.Tag is int)
			{
				Select((int)theItem.Tag, true);
				Close();
			}
		}

		protected void Select(int theIndex, bool theRaise)
		{
			// -1 is accepted and clears the selection; other out-of-range values are ignored
			// silently. The text is set even when the index is unchanged, but Changed is raised
			// only for a real change made with theRaise set.
			if (theIndex < -1 || theIndex >= mItems.Count)
			{
				return;
			}
			bool aChanged = theIndex != mSelectedIndex;
			mSelectedIndex = theIndex;
			Text = theIndex >= 0 ? mItems[theIndex] : string.Empty;
			if (aChanged && theRaise)
			{
				raiseComboBoxEvent(ComboBoxEvent.Changed, mSelectedIndex);
			}
		}

		public void raiseComboBoxEvent(ComboBoxEvent theEvent, object theParam)
		{
			// Like the check box, the form gets the event first, then the listener; the parameter
			// is the new index for Changed and null for Opened and Closed.
			if (form != null) { form.OnComboBoxEvent(this, theEvent, theParam); }
			if (ComboBoxListener != null) { ComboBoxListener(this, theEvent, theParam); }
		}
	}
}
