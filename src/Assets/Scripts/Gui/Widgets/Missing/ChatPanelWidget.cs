using System.Collections.Generic;
using Common;
using Geom2d;

namespace Gui
{
	/// <summary>
	/// The message list of a chat: ChatMessageWidget children laid out top to bottom at the panel's width,
	/// keeping at most "max_messages"; it follows the newest message while scrolled to the bottom, scrolls by
	/// the mouse wheel, and shows the action buttons of one message at a time.
	/// </summary>
	public class ChatPanelWidget : AnchorWidget
	{
		public new const string TypeName = "chat_panel";

		[BindAttribute("message_spacing")]
		protected int mSpacing = 0;
		[BindAttribute("max_messages")]
		protected int mMaxMessages = 100;
		/// Pixels scrolled per unit of the mouse wheel (a notch is 0.1).
		[BindAttribute("wheel_speed")]
		protected int mWheelSpeed = 200;

		protected int mScrollPos = 0;
		protected int mContentHeight = 0;
		protected bool mFollowBottom = true;
		protected int mLaidOutHeights = -1;
		protected int mLaidOutPanelHeight = -1;
		protected ChatMessageWidget mButtonsShownFor;

		public ChatPanelWidget() : base()
		{
			if (GetType() == typeof(ChatPanelWidget))
			{
				Reset();
			}
		}

		public int ScrollPos
		{
			get { return mScrollPos; }
			set
			{
				SetScrollPos(value);
				mFollowBottom = mScrollPos >= MaxScrollPos;
			}
		}

		public int MaxScrollPos
		{
			get { return System.Math.Max(0, mContentHeight - Height); }
		}

		public int MessageCount
		{
			get { return mChilds.Count; }
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			ChatPanelWidget aWidget = theWidget as ChatPanelWidget;
			if (aWidget != null)
			{
				mSpacing = aWidget.mSpacing;
				mMaxMessages = aWidget.mMaxMessages;
				mWheelSpeed = aWidget.mWheelSpeed;
			}
			return this;
		}

		public override void Reset()
		{
			base.Reset();
			mSpacing = 0;
			mMaxMessages = 100;
			mWheelSpeed = 200;
			mScrollPos = 0;
			mContentHeight = 0;
			mFollowBottom = true;
			mLaidOutHeights = -1;
			mLaidOutPanelHeight = -1;
			mButtonsShownFor = null;
		}

		public override Widget Clone()
		{
			return new ChatPanelWidget().Copy(this);
		}

		//=======================================================================
		/// Adds a message widget for the item at the bottom, dropping the oldest beyond max_messages.
		public ChatMessageWidget AddMessage(ChatItem theItem)
		{
			ChatMessageWidget aMessage = new ChatMessageWidget(theItem);
			AddChild(aMessage);
			while (mMaxMessages > 0 && mChilds.Count > mMaxMessages)
			{
				RemoveChild(mChilds.First);
			}
			updateChildPositions();
			return aMessage;
		}

		public void Clear()
		{
			mButtonsShownFor = null;
			RemoveAllChilds();
			mScrollPos = 0;
			mFollowBottom = true;
			updateChildPositions();
		}

		/// Lays the messages out again (a message calls it when its height changed).
		public void updateChildPositions()
		{
			int aY = 0;
			int aHeights = 0;
			bool aFirst = true;
			for (LinkedListNode<Widget> it = mChilds.First; it != null; it = it.Next)
			{
				Widget aChild = it.Value;
				if (!aChild.Visible)
				{
					continue;
				}
				if (!aFirst)
				{
					aY += mSpacing;
				}
				aFirst = false;
				aChild.Position = new Vector(0, aY);
				aY += aChild.Height;
				aHeights += aChild.Height;
			}
			mContentHeight = aY;
			mLaidOutHeights = aHeights;
			mLaidOutPanelHeight = Height;
			SetScrollPos(mFollowBottom ? MaxScrollPos : mScrollPos);
			Invalidate();
		}

		/// Shows the buttons of the message under the mouse and hides those of the others.
		public void onBeginShowChildButtons(ChatMessageWidget theMessage)
		{
			if (mButtonsShownFor != null && mButtonsShownFor != theMessage && mButtonsShownFor.Parent == this)
			{
				mButtonsShownFor.hideButtons();
			}
			mButtonsShownFor = theMessage;
			if (theMessage != null)
			{
				theMessage.showButtons();
			}
		}

		//=======================================================================
		public override void OnChildRemoved(Widget theWidget)
		{
			base.OnChildRemoved(theWidget);
			if (theWidget == mButtonsShownFor)
			{
				mButtonsShownFor = null;
			}
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			// the messages size themselves in their state update: lay out again when a height (or the panel's) changed
			int aHeights = 0;
			for (LinkedListNode<Widget> it = mChilds.First; it != null; it = it.Next)
			{
				if (it.Value.Visible)
				{
					aHeights += it.Value.Height;
				}
			}
			if (aHeights != mLaidOutHeights || Height != mLaidOutPanelHeight)
			{
				updateChildPositions();
			}
		}

		public override void MouseWheel(float theValue)
		{
			base.MouseWheel(theValue);
			ScrollPos = mScrollPos - (int)(theValue * mWheelSpeed);
		}

		protected void SetScrollPos(int thePos)
		{
			mScrollPos = System.Math.Max(0, System.Math.Min(thePos, MaxScrollPos));
			Origin = new Vector(0, -mScrollPos);
		}
	}
}
