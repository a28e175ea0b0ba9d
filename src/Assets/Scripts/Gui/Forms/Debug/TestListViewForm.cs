using System;

namespace Gui
{
	/// <summary>
	/// Debug form for the list view: "list" (a ListViewWidget with its scroll bar) gets items made from the
	/// hidden template "item" (a list view item with a "text" rich text), one at a time (shown at once and
	/// scrolled into view) or twenty at a time; the selected item can be removed, the list cleared; the
	/// selection and the item events are shown in "selected" and "status", the item count in "count".
	/// </summary>
	public class TestListViewForm : MoveForm
	{
		public new const string TypeName = "TestListViewForm";

		[BindWidget("list")]
		protected ListViewWidget mList;
		[BindWidget("item")]
		protected ListViewItemWidget mItemTemplate;
		[BindWidget("selected")]
		protected RichTextWidget mSelected;
		[BindWidget("count")]
		protected RichTextWidget mCount;
		[BindWidget("status")]
		protected RichTextWidget mStatus;

		protected int mItemIndex = 0;

		public TestListViewForm()
		{
			if (GetType() == typeof(TestListViewForm))
				Reset();
		}

		public override string GetTypeName() { return TypeName; }
		public override Widget Copy(Widget theWidget) { base.Copy(theWidget); TestListViewForm aWidget = theWidget as TestListViewForm; if (aWidget != null) { } return this; }

		public override void Reset()
		{
			mList = null;
			mItemTemplate = null;
			mSelected = null;
			mCount = null;
			mStatus = null;
			mItemIndex = 0;
			base.Reset();
		}
		public override Widget Clone() { return new TestListViewForm().Copy(this); }

		public override void OnBindWidget(Widget theChild)
		{
			if (theChild is ListViewWidget)
			{
				ListViewWidget aList = theChild as ListViewWidget;
				aList.Listener += OnListViewEvent;
			}

			base.OnBindWidget(theChild);
		}

		public override void OnActivate()
		{
			base.OnActivate();

			if (mItemTemplate != null)
				mItemTemplate.Visible = false;
			for (int i = 0; i < 5; ++i)
				AddItem(false);
			if (mList != null)
			{
				mList.ResizeAllItemToMaxWidth();
				mList.InvalidateBound();
			}
			UpdateInfo();
		}

		public override void OnDeactivate()
		{
			if (mList != null)
				mList.Listener -= OnListViewEvent;
			base.OnDeactivate();
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			if (theEvent != ButtonEvent.Click || mList == null)
				return;

			if (theButton.Name == "close_button")
			{
				Manager.Singleton.DeactivateForm(Name);
			}
			else if (theButton.Name == "add_button")
			{
				ListViewItemWidget anItem = AddItem(true);
				if (anItem != null)
					mList.EnsureVisible(anItem);
			}
			else if (theButton.Name == "add_many_button")
			{
				for (int i = 0; i < 20; ++i)
					AddItem(false);
				mList.ResizeAllItemToMaxWidth();
				mList.InvalidateBound();
				mList.UpdateState();
			}
			else if (theButton.Name == "remove_button")
			{
				if (mList.SelectedItem != null)
					mList.RemoveItem(mList.SelectedItem);
			}
			else if (theButton.Name == "clear_button")
			{
				mList.RemoveAllItems();
			}
			UpdateInfo();
		}

		protected void OnListViewEvent(ListViewWidget theWidget, ListViewEvent theEvent, ListViewItemWidget theItem, object theParam)
		{
			switch (theEvent)
			{
				case ListViewEvent.Selchanged:
					UpdateInfo();
					break;
				case ListViewEvent.ItemMouseClick:
				case ListViewEvent.ItemMouseDown:
				case ListViewEvent.ItemMouseUp:
				case ListViewEvent.ItemMouseWheel:
					if (mStatus != null)
						mStatus.Text = string.Format("{0} {1}", theEvent, theItem != null ? theItem.Name : string.Empty);
					break;
			}
		}

		/// A new item from the template, titled by its number; theImmediate shows it at once.
		protected ListViewItemWidget AddItem(bool theImmediate)
		{
			if (mList == null)
				return null;
			ListViewItemWidget anItem = mItemTemplate != null ? mItemTemplate.Clone() as ListViewItemWidget : new ListViewItemWidget();
			if (anItem == null)
				return null;
			anItem.Name = string.Format("item{0}", mItemIndex);
			anItem.Visible = true;
			RichTextWidget aText = anItem.FindWidget("text") as RichTextWidget;
			if (aText != null)
				aText.Text = string.Format("item {0}", mItemIndex);
			++mItemIndex;
			mList.AddItem(anItem, theImmediate);
			return anItem;
		}

		protected void UpdateInfo()
		{
			if (mList == null)
				return;
			if (mCount != null)
				mCount.Text = string.Format("{0}", mList.GetItemCount());
			if (mSelected != null)
				mSelected.Text = mList.SelectedItem != null ? mList.SelectedItem.Name : string.Empty;
		}
	}
}
