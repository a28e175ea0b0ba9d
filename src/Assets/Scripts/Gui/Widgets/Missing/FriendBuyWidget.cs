using System;
using Logic;

namespace Gui
{
	/// <summary>
	/// A friend place of a dungeon army (DungeonFriendsForm): taken by an accepted friend ("friend" shown,
	/// its client id kept), or free, with a button to buy a hired friend ("buy_button", showing the price)
	/// when one can be bought and a button to invite friends ("invite_button") otherwise.
	/// The buttons call Listener (buy) and InviteFriendListener (invite).
	/// </summary>
	public class FriendBuyWidget : CustomWidget
	{
		public new const string TypeName = "FriendBuyWidget";

		[BindWidget("friend")]
		protected Widget _friend = null;
		[BindWidget("buy_button")]
		protected ButtonWidget _buyButton = null;
		[BindWidget("invite_button")]
		protected ButtonWidget _inviteButton = null;

		public FriendBuyWidget() : base()
		{
			if (GetType() == typeof(FriendBuyWidget))
			{
				Reset();
			}
			if (_buyButton != null)
			{
				_buyButton.Listener += OnButton;
			}
			if (_inviteButton != null)
			{
				_inviteButton.Listener += OnButton;
			}
		}

		/// Called when the buy button is clicked.
		public Action<FriendBuyWidget> Listener { get; set; }

		/// Called when the invite button is clicked.
		public Action InviteFriendListener { get; set; }

		/// The client id of the friend in this place (0: free).
		public int friendClientId { get; private set; }

		public bool canBuy { get; private set; }

		public int price { get; private set; }

		public bool credits { get; private set; }

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Clone()
		{
			return new FriendBuyWidget().Copy(this);
		}

		/// Shows the place: the friend in it (0: free), whether a friend can be bought for the price (in
		/// credits or in money).
		public void init(int theFriendClientId, bool theCanBuy, int thePrice, bool theCredits)
		{
			friendClientId = theFriendClientId;
			canBuy = theCanBuy;
			price = thePrice;
			credits = theCredits;

			if (_friend != null)
			{
				_friend.Visible = friendClientId != 0;
			}
			if (_buyButton != null)
			{
				_buyButton.Visible = friendClientId == 0 && canBuy;
				_buyButton.Format(_buyButton.TextId, ShopHelper.getPriceIconId(credits), price);
			}
			if (_inviteButton != null)
			{
				_inviteButton.Visible = friendClientId == 0 && !canBuy;
			}
		}

		/// Enables the buttons while no request is pending.
		public void updateGuiState(bool theEnabled)
		{
			if (_buyButton != null)
			{
				_buyButton.Enabled = theEnabled;
			}
			if (_inviteButton != null)
			{
				_inviteButton.Enabled = theEnabled;
			}
		}

		protected void OnButton(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			if (theEvent != ButtonEvent.Click)
			{
				return;
			}
			if (theButton == _buyButton && Listener != null)
			{
				Listener(this);
			}
			else if (theButton == _inviteButton && InviteFriendListener != null)
			{
				InviteFriendListener();
			}
		}
	}
}
