/*
 * Shows the crew-recruitment window for a dungeon: a grid of friend slots built from the hero
 * dungeon info, a buy button that pays for every missing slot, and an invite button that asks the
 * server for a request link and then opens the invite form. Show creates or reuses one static
 * instance and passes it the info. OnActivate and _init each call _updateData, which rebuilds the
 * grid and widgets only once the form is loaded and info is set, so the second of the two to run
 * does the drawing. Static updateGuiState, updateData and stopWaitForRequests let other code
 * refresh the open form or clear the pending-invite flag. Two flags, _waitForUpdateData and
 * _waitForRequests, disable the slot widgets and buttons while a purchase or an invite is in
 * flight.
 */
using System;
using Common;
using System.Linq;
using System.Collections.Generic;

using Logic;

namespace Gui
{
	public class DungeonFriendsForm: Form
	{
		public const string TypeName = "DungeonFriendsForm";
		public const string _avatarPath = "textures/units_avatars/";
		
		/// <summary>
		/// The single open instance; Show sets it and OnDeactivate clears it, so the static helpers
		/// do nothing while the form is closed.
		/// </summary>
		private static DungeonFriendsForm _form = null;
		/// <summary>
		/// Static, so it outlives a single opening; it is set after a request link arrives and
		/// cleared by stopWaitForRequests, by an empty link, or by Show when it creates a new
		/// instance.
		/// </summary>
		private static bool _waitForRequests   = false;


		/// <summary>
		/// Set when DungeonHelper accepts a purchase request; _fillFriends clears it when the grid
		/// is rebuilt.
		/// </summary>
		private bool _waitForUpdateData = false;
		
		private SharedTypes.HeroDungeonInfo _info = null;
		private bool 						_bFormLoaded = false;
		private LogicSession 				_session = GameCore.getSession();

        [BindWidget("title")]
        private RichTextWidget _title                               = null;
        [BindWidget("crewTitle")]
        private RichTextWidget _crewTitle                           = null;
        [BindWidget("friends")]
        private Widget _friends                                     = null;
        [BindWidget("moneyIcon")]
        private ImageWidget _moneyIcon                              = null;
        [BindWidget("credits_plank")]
        private Widget _credits_plank                               = null;
        [BindWidget("credits_count")]
        private RichTextWidget _credits_count                       = null;
        [BindWidget("armyName")]
        private RichTextWidget _armyName                            = null;
        [BindWidget("armyAvatar")]
        private ImageWidget _armyAvatar                             = null;
        [BindWidget("inviteBtn")]
        private ButtonExWidget _inviteBtn                           = null;
        [BindWidget("buyBtn")]
        private ButtonExWidget _buyBtn                              = null;

        /// <summary>
        /// Read once when the form is constructed; null hides the buy button and credits plank and
        /// gives every slot a price of 0.
        /// </summary>
        private SharedTypes.ItemForCredits2 _buyFriendShopItem      = DungeonHelper.getBuyFriendShopItem();

		private static Common.Logger.Logger _log = Common.Logger.Logger.get( typeof(DungeonFriendsForm) );

        private List<string> restrictedFriends;
        private string _eventKey;


        public enum DungeonFriendsEvent
        {
            BuyDungeonFriends,
        };

        public delegate void DungeonFriendsListenerDelegate(DungeonFriendsForm theForm, DungeonFriendsEvent theEvent, object param);
        /// <summary>
        /// Called after every buy attempt, whether or not the purchase request was started.
        /// </summary>
        protected DungeonFriendsListenerDelegate mDungeonFriendsListener = null;

        public DungeonFriendsListenerDelegate DungeonFriendsListener
        {
            get
            {
                return mDungeonFriendsListener;
            }
            set
            {
                mDungeonFriendsListener = value;
            }
        }

		public DungeonFriendsForm()
		{
			// Reset runs only when the object is exactly this type, not for subclasses.
			if (GetType() == typeof(DungeonFriendsForm))
			{
				Reset();
			}
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		public static void CloseForm()
		{
			Manager.Singleton.DeactivateForm(_form);
		}

		public static void stopWaitForRequests()
		{
			_waitForRequests = false;
		}

		public static void updateGuiState()
		{
			if ( _form != null )
				_form._updateWidgets();
		}

		public static void updateData()
		{
			if ( _form != null )
				_form._updateData();
		}
		
		public override void OnDeactivate()
		{
			// Matches the subscription made in OnActivate, so a closed form stops receiving trade
			// results.
			if (_session != null) _session.tradeOperationResultSet -= waitForTradeResult;
			_form = null;
			base.OnDeactivate();
		}
		
		public override void OnActivate()
		{
			base.OnActivate();
			if (_session != null) _session.tradeOperationResultSet += waitForTradeResult;
			// Marks the form ready for _updateData; if Show has already called _init, this call
			// draws the grid.
			_bFormLoaded = true;
			_updateData();
		}
		
		static internal DungeonFriendsForm Show(SharedTypes.HeroDungeonInfo info)
		{
			
			// Reuses the open instance; only a newly activated form clears the pending-invite
			// flag.
			if (_form == null)
			{
				_form = Manager.Singleton.ActivateForm(TypeName,true) as DungeonFriendsForm;
                _waitForRequests = false;
            }
			
			// The cast yields null when activation fails or returns another form type, and then
			// nothing is initialised.
			if (_form == null) 
				return null;

			_form._init(info);

			return _form;
		}
		
		public ButtonWidget getInviteButton()
		{
			return _inviteBtn;
		}
		
		private void _init(SharedTypes.HeroDungeonInfo info)
		{
			if (info == null) return;
			Logic.ArmyTemplate army  = _session.armiesContainer.getArmy(info.armyId);
			_armyAvatar.ImageId = _avatarPath + army.icon;

			_info = info;
			
			_armyName.Format(army.name);
			
			_updateData();
		}
		
		private void _updateWidgets()
		{
			// Both guards are needed because activation and _init can arrive in either order.
			if ( _bFormLoaded == false || _info == null )
				return;
			
			Logic.ArmyTemplate army  = _session.armiesContainer.getArmy(_info.armyId);
			
			if (army == null)
			{
				_log.ErrorA("Army template {0} not found", _info.armyId);
				return;
			}
				
			_title.Format("DF_Title");
			// Shows accepted members against the slot limit, for example 3 of 5.
			_crewTitle.Format(_info.getAcceptedRequests(), _info.limitCount);
			
			if(_buyFriendShopItem != null)
			{
				_buyBtn.IconId = ShopHelper.getPriceIconId(_buyFriendShopItem.credits);
				// The total covers every missing friend: an actualPrice of 10 with 3 needed
				// friends shows 30.
				_buyBtn.Format(_buyFriendShopItem.actualPrice * _info.getNeededFriends());
				_updateCredits();
			}
			else
			{
				_credits_plank.Visible = false;
				_buyBtn.Visible = false;
				_buyBtn.Format(string.Empty);
                // Without a buy button the invite button is centred: a parent 400 wide and a
                // button 120 wide give x = 140.
                _inviteBtn.Position = new Geom2d.Vector((_inviteBtn.Parent.Width - _inviteBtn.Width) / 2, _inviteBtn.Position.Y);
            }
			_updateFriendsGUIState();
		}

		private void _updateCredits()
		{
			if(_buyFriendShopItem != null)
				_moneyIcon.ImageId = ShopHelper.getPriceIconId(_buyFriendShopItem.credits);
			LogicSession session = GameCore.getSession();
			SharedTypes.HeroDescription description = null;

			if (session != null && session.playerData != null)
				description = session.playerData.description;
			// Credit items show the crystal balance, and only when the session money type is
			// Crystal, otherwise the count is left as it was; non-credit items show the regular
			// money balance.
			if (_buyFriendShopItem.credits)
			{
				if (session.moneyType == SharedTypes.MoneyType.Crystal)
				{
					_credits_count.Format(Helper.GetFormattedMoneyString((uint)description.GetMoney(SharedTypes.MoneyType.Crystal)));
				}
			}
			else _credits_count.Format(Helper.GetFormattedMoneyString((uint)description.GetMoney(SharedTypes.MoneyType.Money)));
		}

		private void _updateData()
		{
			if ( _bFormLoaded == false || _info == null )
				return;
			
			_fillFriends();
			
			_updateWidgets();
		}
		
		internal void _updateFriendsGUIState()
		{
			for (LinkedListNode<Widget> it = _friends.FirstChild; it != null; it = it.Next)
			{
				FriendBuyWidget widget = it.Value as FriendBuyWidget;

				if (widget != null)
					widget.updateGuiState( !_waitForUpdateData && !_waitForRequests );
			}
			
			// Buttons are enabled only when no purchase, battle start, trade or invite request is
			// pending and the dungeon info reports it cannot start the battle.
			bool buttonsEnabled = !_waitForUpdateData && !_session.waitingForStartBattle &&
				!_session.waitingForTradeOperationResult && !_waitForRequests &&
					!_info.canStartBattle();
			
			_inviteBtn.Enabled = buttonsEnabled;
			_buyBtn.Enabled = buttonsEnabled;
		}

		private void _fillFriends()
		{
			// The grid is rebuilt from scratch on each call, and the purchase wait is cleared
			// because fresh data has arrived.
			_friends.RemoveAllChilds();
			
			_waitForUpdateData = false;
			
			int count = _info.limitCount;
			int COL = 5;

			// n is the number of rows of at most 5, then m spreads the slots evenly: 7 slots give
			// n = 1 + 1 = 2 and m = 3 + 1 = 4, so rows of 4 and 3.
			int n = count / COL + (count % COL > 0 ? 1 : 0);
			int m = count / n + (count % n > 0 ? 1 : 0);

			double x = 0, y = 0;
			double dx = 0, dy = 0;
			double t;
			double last;
			for (int row = 0; row < n; ++row)
			{
				t = 0;
				// last marks the first slot of each row, where the margins are computed; t is the
				// extra left offset used for a short final row.
				last = 1;
				int rest = m;
				for (int col = 0; col < m; ++col)
				{
					int i = row * m + col;
					if (i >= count)
						break;
					int friend = 0;
					// Slots past the accepted list keep friend id 0, and such a slot is flagged
					// buyable only when the price is nonzero.
					if (_info.acceptedClients != null && i < _info.acceptedClients.Count)
						friend = _info.acceptedClients[i];
					FriendBuyWidget widget = new FriendBuyWidget();

					bool credits = (_buyFriendShopItem!=null)? _buyFriendShopItem.credits : false;
					int price = (_buyFriendShopItem!=null)? _buyFriendShopItem.actualPrice : 0;

					widget.init(friend, (friend == 0 && price != 0), price, credits);
					widget.Listener += onBuyFriend;
					widget.InviteFriendListener += _inviteFriends;

					if (last == 1) //first element
					{
						// Equal gaps around m widgets: dx = (width - m*w)/(m+1), and dy likewise
						// for n rows.
						dx = (_friends.Width - (double)m * widget.Width) / (m + 1);
						dy = (_friends.Height - (double)n * widget.Height) / (n + 1);
						
						// With 7 slots in rows of 4 the second row starts at i = 4, so rest = 3
						// and t = (width - (4*dx + 3*w))/2 centres those three slots.
						if (count - i < m) // if last bar not full - same margin for elements
						{
							rest = count - i;
							t = (_friends.Width - ((rest + 1) * dx + rest * widget.Width)) / 2;
						}
						last = 0;

					}
					x = t + (col + 1) * dx + col * widget.Width;
					y = (row + 1) * dy + row * widget.Height;
					widget.Position = new Geom2d.Vector((int)x, (int)y);

					_friends.AddChild(widget);
				}

			}
		}

		public void onBuyFriend(FriendBuyWidget theWidget)
		{
			_buyFriend(false);
		}
		
		/// <summary>
		/// bAll is true from the buy button and false from a slot widget; the flag that disables
		/// the controls is set only when DungeonHelper reports the purchase was sent.
		/// </summary>
		private void _buyFriend(bool bAll)
		{
			if ( DungeonHelper.tryBuyDungeonFriend(_info, bAll) )
				_waitForUpdateData = true;
			if (mDungeonFriendsListener != null) mDungeonFriendsListener(this, DungeonFriendsEvent.BuyDungeonFriends, _info);
		}
		
		public void waitForTradeResult(bool result)
		{
			// A failed trade rebuilds the grid, which also clears _waitForUpdateData so the
			// controls can become enabled again.
			if(!result)
				_updateData();
		}
		
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			
			if (theEvent == ButtonEvent.Click)
			{
				// Close buttons are matched by widget name because they are not bound to fields.
				if(theButton.Name == "globalCloseBtn" || theButton.Name == "closeBtn2")
					CloseForm();
				else if (theButton == _inviteBtn)
					_inviteFriends();
				else if (theButton == _buyBtn)
					_buyFriend(true);
			}
		}

		private void _inviteFriends()
		{
			SocialNetworkApi socNetApi = GameCore.getSocialNetworkApi();
			// No invite request is made without a social network API; the server answers through
			// getDungeonRequestLinkIdCallback.
			if (socNetApi != null)
			{
                _session.serverLocation.getDungeonRequestLinkId(_info.armyId, getDungeonRequestLinkIdCallback);
			}
		}

		public void getDungeonRequestLinkIdCallback(string extLinkId, int status)
		{
			// A nonzero status only logs; _waitForRequests keeps whatever value it had.
			if (status != 0)
			{
                UnityEngine.Debug.LogError(string.Format("Callback getDungeonRequestLinkIdCallback called with error status {0}", status));
				return;
			}

			// An empty link ends the invite attempt and refreshes the buttons.
			if (string.IsNullOrEmpty(extLinkId))
			{
				_waitForRequests = false;
				_updateWidgets();
				return;
			}

			SocialNetworkApi socNetApi = GameCore.getSocialNetworkApi();
			if (socNetApi != null)
			{
				restrictedFriends = new List<string>();
                _eventKey = extLinkId;

                // Friends already accepted into the crew and found in the friends bar cache are
                // excluded from the invite list.
                FriendsBarCache cache = GameCore.getFriendsBarCache();
                if (cache != null && _info.acceptedClients != null)
                {
                    foreach (var friendSocNetId in _info.acceptedClients)
                    {
                        var bar = cache.findFriendBarItem(friendSocNetId);
                        if (bar != null)
                        {
                            _log.Info("Restricted by accepted friend {0}", bar.mSocNetId);
                            restrictedFriends.Add(bar.mSocNetId);
                        }
                    }
                }

                // The invite limit is this base coefficient minus the number of friends on
                // cooldown: 50 with 12 cooldown entries leaves 38.
                int restrictionCooldownCount = GameCore.getSession().baseCoefficients.dungeonMaxFriendsCooldownCount;
                List<SharedTypes.DungeonRequestCooldown> dungeonRequestCooldowns = _session.playerData.dungeonManager.getDungeonsCooldown();

				if (dungeonRequestCooldowns != null)
                {
                    foreach (var dungeonRequestCooldown in dungeonRequestCooldowns)
                    {
                        _log.Info("Restricted by cooldown friend {0}", dungeonRequestCooldown.socNetId);
                        restrictedFriends.Add(dungeonRequestCooldown.socNetId);
                    }
                    restrictionCooldownCount -= dungeonRequestCooldowns.Count;
                }

				// Marks the invite as pending and redraws, which disables the slots and both
				// buttons until the flag is cleared.
				_waitForRequests = true;

				_updateWidgets();
				
				string kontData = string.Empty;
				
				if (_session != null && _session._kontagent != null)
				{
					// The statistics text is looked up by the dungeon node id and stays empty when
					// the session has no entry for it.
					string dungeonKey = _info.nodeId.ToString();
					
					Dictionary<string, string> kontagentDictionary = _session._kontagent.dictionary;
					if (kontagentDictionary.ContainsKey(dungeonKey))
						kontData = kontagentDictionary[dungeonKey];
				}

                _log.Info("Dungeon statistics data: " + kontData);
                _log.Info("Dungeon invites limit: " + restrictionCooldownCount);

                Invite50FriendsForm.Show(restrictedFriends, Invite50FriendsForm.Mode.Dungeon, _eventKey, kontData, restrictionCooldownCount);
			}
		}

	} // DungeonFriendsForm
}
