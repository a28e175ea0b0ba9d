using System.Collections.Generic;
using Common;
using Geom2d;
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// A chat: channels of messages (ChatChannel), one tab button per channel shown (AddTabByIds), the
	/// messages of the selected channel in its ChatPanelWidget, an EditWidget where Enter hands the typed
	/// line to the Listener (ChatEvent.AddItem; the line is shown when the listener leaves theEcho set), and a
	/// button ("hide_button") that folds the chat away. Its parts come from its layout ("chat"): the first
	/// ChatPanelWidget and EditWidget, the "tabs" container with an optional "tab" button as the template
	/// of the tabs, and "hide_button"; without a panel it makes one the size of the chat.
	/// </summary>
	public class ChatWidget : CustomWidget
	{
		public new const string TypeName = "chat";

		[BindAttribute("max_items")]
		protected int mMaxItems = 100;
		[BindAttribute("tab_spacing")]
		protected int mTabSpacing = 2;

		protected Dictionary<uint, ChatChannel> mChannels = new Dictionary<uint, ChatChannel>();
		protected List<ButtonWidget> mTabs = new List<ButtonWidget>();
		protected uint mCurrentChannel = ChatChannel.InvalidId;
		protected bool mHidden = false;

		protected ChatPanelWidget mPanel;
		protected EditWidget mEdit;
		protected ButtonWidget mHideButton;
		protected Widget mTabsContainer;
		protected ButtonWidget mTabTemplate;
		/// The panel was made by the chat (its layout has none): it fills the chat below the tabs.
		protected bool mOwnPanel = false;
		private bool mFindingParts = false;

		public ChatWidget() : base()
		{
			if (GetType() == typeof(ChatWidget))
			{
				Reset();
			}
		}

		public ChatListener Listener { get; set; }

		/// Whether the chat is folded away (only its hide button shows).
		public bool isHidden
		{
			get { return mHidden; }
			set { SetHidden(value); }
		}

		public ButtonWidget HideButton
		{
			get { return mHideButton; }
		}

		public ChatPanelWidget Panel
		{
			get { return mPanel; }
		}

		public EditWidget Edit
		{
			get { return mEdit; }
		}

		/// The channel whose messages are shown.
		public uint CurrentChannel
		{
			get { return mCurrentChannel; }
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			ChatWidget aWidget = theWidget as ChatWidget;
			if (aWidget != null)
			{
				mMaxItems = aWidget.mMaxItems;
				mTabSpacing = aWidget.mTabSpacing;
				FindParts();
			}
			return this;
		}

		public override void Reset()
		{
			mMaxItems = 100;
			mTabSpacing = 2;
			mChannels.Clear();
			mTabs.Clear();
			mCurrentChannel = ChatChannel.InvalidId;
			mHidden = false;
			Listener = null;
			base.Reset();
			FindParts();
		}

		public override Widget Clone()
		{
			return new ChatWidget().Copy(this);
		}

		//=======================================================================
		/// Adds a tab for the channel, titled by the text id, with the tooltip text id.
		public ButtonWidget AddTabByIds(string theTextId, string theToolTipId, uint theChannelId)
		{
			ButtonWidget aTab = FindTab(theChannelId);
			if (aTab == null)
			{
				aTab = mTabTemplate != null ? (ButtonWidget)mTabTemplate.Clone() : new ButtonWidget();
				aTab.Name = "tab" + theChannelId;
				aTab.Visible = true;
				aTab.Tag = theChannelId;
				aTab.Listener += OnTabEvent;
				mTabsContainer.AddChild(aTab);
				mTabs.Add(aTab);
			}
			aTab.TextId = theTextId;
			aTab.ToolTip.TextId = theToolTipId;
			GetChannel(theChannelId);
			LayoutTabs();
			return aTab;
		}

		/// Shows the messages of the channel and presses its tab.
		public void SelectTab(uint theChannelId)
		{
			mCurrentChannel = theChannelId;
			foreach (ButtonWidget aTab in mTabs)
			{
				aTab.Pressed = (uint)aTab.Tag == theChannelId;
			}
			if (mPanel != null)
			{
				mPanel.Clear();
				ChatChannel aChannel = GetChannel(theChannelId);
				Queue<ChatItem>.Enumerator it = aChannel.GetEnumerator();
				while (it.MoveNext())
				{
					mPanel.AddMessage(it.Current);
				}
			}
		}

		/// Adds a line (a system line: no author) to the channel.
		public ChatItem AddItem(uint theChannelId, string theText)
		{
			return AddItem(theChannelId, theText, false);
		}

		/// Adds a line (a system line: no author) to the channel; theSelectTab shows that channel.
		public ChatItem AddItem(uint theChannelId, string theText, bool theSelectTab)
		{
			return AddItem(theChannelId, theText, string.Empty, string.Empty, -1, uint.MaxValue, theSelectTab);
		}

		/// Adds a line written by a player to the channel; theSelectTab shows that channel.
		public ChatItem AddItem(uint theChannelId, string theText, string theNick, string theChevron, int thePlayerId, ulong theHeroId, bool theSelectTab)
		{
			ChatChannel aChannel = GetChannel(theChannelId);
			ChatItem anItem = aChannel.EnqueueItem(theText ?? string.Empty, theNick, theChevron, thePlayerId, theHeroId);
			while (mMaxItems > 0 && aChannel.ItemCount > mMaxItems)
			{
				aChannel.DequeueItem();
			}

			if (theSelectTab && theChannelId != mCurrentChannel && FindTab(theChannelId) != null)
			{
				SelectTab(theChannelId);
			}
			else if (theChannelId == mCurrentChannel && mPanel != null)
			{
				mPanel.AddMessage(anItem);
			}
			return anItem;
		}

		/// Puts the keyboard focus in the edit box (unfolding the chat).
		public void SetFocus()
		{
			SetHidden(false);
			if (mEdit != null)
			{
				Manager.Singleton.SetFocus(mEdit);
			}
		}

		/// Whether the point (screen coordinates) is on a shown part of the chat.
		public bool HitCheckEx(Vector thePos)
		{
			if (!WorldVisible || !WorldRect.Contains10(thePos))
			{
				return false;
			}
			for (LinkedListNode<Widget> it = mChilds.First; it != null; it = it.Next)
			{
				if (it.Value.Visible && it.Value.WorldRect.Contains10(thePos))
				{
					return true;
				}
			}
			return false;
		}

		//=======================================================================
		protected ChatChannel GetChannel(uint theChannelId)
		{
			ChatChannel aChannel;
			if (!mChannels.TryGetValue(theChannelId, out aChannel))
			{
				aChannel = new ChatChannel(theChannelId);
				mChannels.Add(theChannelId, aChannel);
			}
			return aChannel;
		}

		protected ButtonWidget FindTab(uint theChannelId)
		{
			foreach (ButtonWidget aTab in mTabs)
			{
				if ((uint)aTab.Tag == theChannelId)
				{
					return aTab;
				}
			}
			return null;
		}

		protected void LayoutTabs()
		{
			int anX = mTabTemplate != null ? mTabTemplate.X : 0;
			int anY = mTabTemplate != null ? mTabTemplate.Y : 0;
			foreach (ButtonWidget aTab in mTabs)
			{
				aTab.Position = new Vector(anX, anY);
				anX += aTab.Width + mTabSpacing;
			}
		}

		/// Parts of the chat added after its own layout (by the layout of its form) replace the made ones.
		public override void OnChildAdded(Widget theWidget)
		{
			base.OnChildAdded(theWidget);
			if (mFindingParts || theWidget == mPanel)
			{
				return;
			}
			FindParts();
		}

		public override void OnUpdateState()
		{
			base.OnUpdateState();
			// parts placed deeper by a layout after the chat was made
			if ((mOwnPanel && FindWidget<ChatPanelWidget>(w => w != mPanel) != null) || (mEdit == null && FindWidget<EditWidget>() != null))
			{
				FindParts();
			}
			if (mOwnPanel && mPanel != null)
			{
				int aTop = 0;
				if (mTabsContainer == this)
				{
					foreach (ButtonWidget aTab in mTabs)
					{
						aTop = System.Math.Max(aTop, aTab.Y + aTab.Height);
					}
				}
				mPanel.Rect = new Geom2d.Rect(0, aTop, Width, System.Math.Max(0, Height - aTop));
			}
		}

		protected void SetHidden(bool theHidden)
		{
			if (mHidden == theHidden)
			{
				return;
			}
			mHidden = theHidden;
			for (LinkedListNode<Widget> it = mChilds.First; it != null; it = it.Next)
			{
				if (it.Value != mHideButton && it.Value != mTabTemplate)
				{
					it.Value.Visible = !mHidden;
				}
			}
			if (mHideButton != null)
			{
				mHideButton.Pressed = mHidden;
			}
		}

		/// Finds the parts of the chat among its children (from its layout).
		protected void FindParts()
		{
			mFindingParts = true;
			// a panel of the layout replaces the one the chat made
			ChatPanelWidget aFound = FindWidget<ChatPanelWidget>(w => !(mOwnPanel && w == mPanel));
			if (aFound != null)
			{
				if (mOwnPanel && mPanel != null && mPanel.Parent == this)
				{
					RemoveChild(mPanel);
				}
				mPanel = aFound;
				mOwnPanel = false;
			}
			else if (mPanel == null || mPanel.Parent == null)
			{
				mPanel = new ChatPanelWidget();
				mPanel.Name = "panel";
				mPanel.Rect = LocalRect;
				mOwnPanel = true;
				AddChild(mPanel);
			}

			if (mEdit != null)
			{
				mEdit.Listener -= OnEditEvent;
			}
			mEdit = FindWidget<EditWidget>();
			if (mEdit != null)
			{
				mEdit.Listener += OnEditEvent;
			}

			if (mHideButton != null)
			{
				mHideButton.Listener -= OnHideButtonEvent;
			}
			mHideButton = FindWidget("hide_button") as ButtonWidget;
			if (mHideButton != null)
			{
				mHideButton.Listener += OnHideButtonEvent;
			}

			mTabsContainer = FindWidget("tabs");
			if (mTabsContainer == null)
			{
				mTabsContainer = this;
			}
			mTabTemplate = mTabsContainer.FindWidget("tab") as ButtonWidget;
			if (mTabTemplate != null)
			{
				mTabTemplate.Visible = false;
			}
			mFindingParts = false;

			// a panel found later shows the selected channel
			if (mCurrentChannel != ChatChannel.InvalidId && mPanel.MessageCount == 0 && GetChannel(mCurrentChannel).ItemCount > 0)
			{
				SelectTab(mCurrentChannel);
			}
		}

		protected void OnTabEvent(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
		{
			if (theEvent == ButtonEvent.Click && theWidget.Tag is uint)
			{
				SelectTab((uint)theWidget.Tag);
			}
		}

		protected void OnHideButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
		{
			if (theEvent == ButtonEvent.Click)
			{
				SetHidden(!mHidden);
			}
		}

		protected bool OnEditEvent(EditWidget theEdit, EditEvent theEvent, object theParam)
		{
			if (theEvent == EditEvent.Key && theParam is KeyCode)
			{
				KeyCode aKey = (KeyCode)theParam;
				if (aKey == KeyCode.Return || aKey == KeyCode.KeypadEnter)
				{
					Send(theEdit.Text);
					theEdit.Text = string.Empty;
				}
			}
			return true;
		}

		/// Hands a typed line to the listener and shows it unless the listener clears theEcho (it then comes
		/// back from the server).
		protected void Send(string theText)
		{
			if (string.IsNullOrEmpty(theText) || theText.Trim().Length == 0)
			{
				return;
			}
			bool anEcho = Listener == null;
			if (Listener != null)
			{
				Listener(this, ChatEvent.AddItem, theText, ref anEcho);
			}
			if (anEcho)
			{
				AddItem(mCurrentChannel == ChatChannel.InvalidId ? ChatChannel.SYSTEM_CHANNEL : mCurrentChannel, theText);
			}
		}
	}
}
