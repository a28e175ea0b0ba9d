using System;
using System.Collections.Generic;

using Common;

namespace Gui
{
	/// <summary>
	/// Debug form for the chat widget: "chat" gets a tab per test channel (system, battle, clan); a typed line
	/// is added to the shown channel as written by a test player and, when "echo_checkbox" is checked, answered
	/// a second later by a test bot; the buttons add a system line (showing the system tab), fill the shown
	/// channel with lines (to try scrolling and the chat's item limit) and fold the chat away.
	/// </summary>
	public class TestChatForm : MoveForm
	{
		public new const string TypeName = "TestChatForm";

		protected const string PlayerNick = "Tester";
		protected const string BotNick = "EchoBot";
		protected const float EchoDelay = 1.0f;

		[BindWidget("chat")]
		protected ChatWidget mChat;
		[BindWidget("echo_checkbox")]
		protected CheckboxWidget mEchoCheckbox;
		[BindWidget("status")]
		protected RichTextWidget mStatus;

		protected int mLineIndex = 0;
		protected bool mActive = false;

		public TestChatForm()
		{
			// The constructor runs Reset only for this exact type; a derived form runs its own.
			if (GetType() == typeof(TestChatForm))
				Reset();
		}

		public override string GetTypeName() { return TypeName; }
		public override Widget Copy(Widget theWidget) { base.Copy(theWidget); TestChatForm aWidget = theWidget as TestChatForm; if (aWidget != null) { } return this; }

		public override void Reset()
		{
			mChat = null;
			mEchoCheckbox = null;
			mStatus = null;
			mLineIndex = 0;
			mActive = false;
			base.Reset();
		}
		public override Widget Clone() { return new TestChatForm().Copy(this); }

		public override void OnBindWidget(Widget theChild)
		{
			if (theChild is ChatWidget)
			{
				ChatWidget aChat = theChild as ChatWidget;
				aChat.Listener += OnChatEvent;
			}

			base.OnBindWidget(theChild);
		}

		public override void OnActivate()
		{
			base.OnActivate();
			mActive = true;

			if (mChat == null)
				return;
			// The handler is removed before it is added. Repeated activations, and the add in
			// OnBindWidget, then leave only one.
			mChat.Listener -= OnChatEvent;
			mChat.Listener += OnChatEvent;
			mChat.AddTabByIds("System", "System channel", ChatChannel.SYSTEM_CHANNEL);
			mChat.AddTabByIds("Battle", "Battle channel", ChatChannel.BATTLE_CHANNEL);
			mChat.AddTabByIds("Clan", "Clan channel", ChatChannel.CLAN_CHANNEL);
			mChat.SelectTab(ChatChannel.SYSTEM_CHANNEL);
			mChat.AddItem(ChatChannel.SYSTEM_CHANNEL, "Chat test: type a line and press Enter.");
			mChat.SetFocus();
			UpdateStatus();
		}

		public override void OnDeactivate()
		{
			mActive = false;
			if (mChat != null)
				mChat.Listener -= OnChatEvent;
			base.OnDeactivate();
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			if (theEvent != ButtonEvent.Click || mChat == null)
				return;

			if (theButton.Name == "close_button")
			{
				Manager.Singleton.DeactivateForm(Name);
			}
			else if (theButton.Name == "system_button")
			{
				// The last argument shows the system tab along with the new line.
				mChat.AddItem(ChatChannel.SYSTEM_CHANNEL, string.Format("System line {0} at {1:HH:mm:ss}", mLineIndex++, DateTime.Now), true);
			}
			else if (theButton.Name == "spam_button")
			{
				uint aChannel = CurrentChannel();
				// Thirty lines a click are meant to overflow the view and reach the chat's item
				// limit.
				for (int i = 0; i < 30; ++i)
				{
					mChat.AddItem(aChannel, string.Format("Line {0}", mLineIndex++), BotNick, string.Empty, 1, 1, false);
				}
			}
			else if (theButton.Name == "fold_button")
			{
				mChat.isHidden = !mChat.isHidden;
			}
			else if (theButton.Name == "focus_button")
			{
				mChat.SetFocus();
			}
			UpdateStatus();
		}

		/// A typed line: shown as the test player's (not echoed by the chat) and answered by the bot when asked.
		protected void OnChatEvent(ChatWidget theChat, ChatEvent theEvent, string theText, ref bool theEcho)
		{
			if (theEvent != ChatEvent.AddItem)
				return;
			// The chat doesn't add the typed line itself; it is added here, with the test player's
			// nick.
			theEcho = false;
			uint aChannel = CurrentChannel();
			theChat.AddItem(aChannel, theText, PlayerNick, string.Empty, 0, 0, false);
			if (mEchoCheckbox != null && mEchoCheckbox.Checked)
			{
				// The channel is taken when the line is typed, so the answer goes there even if
				// the tab changes within EchoDelay seconds.
				CommandManager.Singleton.Post(OnEchoCommand, this, new KeyValuePair<uint, string>(aChannel, theText), EchoDelay);
			}
			UpdateStatus();
		}

		protected void OnEchoCommand(object theSender, object theData)
		{
			// The form may close within the delay; mActive turns false then, and the late echo is
			// dropped.
			if (!mActive || mChat == null || !(theData is KeyValuePair<uint, string>))
				return;
			KeyValuePair<uint, string> aLine = (KeyValuePair<uint, string>)theData;
			mChat.AddItem(aLine.Key, string.Format("You said: {0}", aLine.Value), BotNick, string.Empty, 1, 1, false);
			UpdateStatus();
		}

		protected uint CurrentChannel()
		{
			// When no tab is selected, the system channel is used.
			return mChat.CurrentChannel == ChatChannel.InvalidId ? ChatChannel.SYSTEM_CHANNEL : mChat.CurrentChannel;
		}

		protected void UpdateStatus()
		{
			if (mStatus == null || mChat == null)
				return;
			mStatus.Text = string.Format("channel {0}, {1} messages shown{2}", CurrentChannel(),
				mChat.Panel != null ? mChat.Panel.MessageCount : 0, mChat.isHidden ? ", folded" : string.Empty);
		}
	}
}
