/*
 * Shows a dungeon-related mail message in one of two modes fixed at construction. In Request mode,
 * another player asks for help with a dungeon army, and the accept button calls
 * acceptIncomingDungeonRequest. In Accept mode, another player has accepted our request, so the
 * send button offers a gift and a checkbox and tooltip show dungeon readiness. Each update method
 * refuses data for the other mode. It then clears cached player data when the other player
 * changes, stores the info, sets the inherited sender id, and refreshes the widgets and player
 * info. updateMessage fills the text template by mode.
 */
using Common;
using Logic;
using AI;

namespace Gui
{
	public sealed class DungeonMessageWidget : MailMessageWidget
	{
		/// <summary>
		/// Unknown matches neither update method, and updateMessage leaves the text unformatted for
		/// it.
		/// </summary>
		public enum Mode
		{
			Unknown,
			Request,
			Accept
		}

		/// <summary>
		/// The army template icon is appended to this prefix to form the image id.
		/// </summary>
		public const string _avatarPath = "textures/units_avatars/";
		private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(DungeonMessageWidget));
		private SharedTypes.DungeonRequestInfo _requestInfo;
		private SharedTypes.HeroDungeonRequest _acceptInfo;
		private Mode _mode;
		private string _armyName = string.Empty;
		private string _nodeName = string.Empty;

		public DungeonMessageWidget(Mode mode)
		{
			_mode = mode;

			if (typeof(DungeonMessageWidget) == GetType())
				Reset();
		}

		#region publics

		/// <summary>
		/// True while the request is Calling or Accepting. The accept button is visible exactly
		/// when this is true.
		/// </summary>
		public bool isCanAcceptRequest
		{
			get;
			private set;
		}

		public bool isAcceptRequestButtonVisible
		{
			get { return isCanAcceptRequest; }
		}

		/// <summary>
		/// True only while our acceptance is in the Accepting state, so a second click cannot send
		/// it again.
		/// </summary>
		public bool isAcceptButtonLocked
		{
			get;
			private set;
		}

		public bool isRequestAccepted
		{
			get;
			private set;
		}

		#endregion

		#region overrided methods

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();

			if (_acceptButton != null)
				_acceptButton.Listener += onButtonEvent;
			if (_sendButton != null)
				_sendButton.Listener += onButtonEvent;
		}

		#endregion

		public void onButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
		{
			var session = GameCore.getSession();

			switch (theEvent)
			{
				case ButtonEvent.Click:
					// Accept goes through only while the button is visible and unlocked. These are
					// the same flags that drive its visibility and enabled state.
					if (theWidget == _acceptButton  && isAcceptRequestButtonVisible && !isAcceptButtonLocked && session != null)
					{
                        session.playerData.dungeonManager.acceptIncomingDungeonRequest(_requestInfo);
					}
					else if (theWidget == _sendButton  && session.playerData.giftsManager.canSendGift(_acceptInfo.acceptedClient))
					{
						session.playerData.dungeonManager.trySendGift(_acceptInfo);
					}
					break;
			}
		}

		internal void updateRequest(Logic.IncomingDungeonRequestInfo idri)
		{
			// A mode mismatch is logged and the update dropped, so none of the widget's fields
			// change.
			if (_mode != Mode.Request)
			{
				_log.Error("Incorrect widget mode {0}, required {1}", _mode, Mode.Request);
				return;
			}

			if (_requestInfo != null && _requestInfo.fromPlayer != idri.info.fromPlayer)
				_clearPlayerData();
			_requestInfo = idri.info;

            _senderHeroId = new Protocol.ObjectId(_requestInfo.fromPlayer);

			// Calling: visible and clickable. Accepting: visible but locked. Accepted: the button
			// is hidden and the accepted checkbox is shown. Any other state leaves all three flags
			// false.
			isCanAcceptRequest = idri.requestState == DungeonManager.RequestState.Calling || DungeonManager.RequestState.Accepting == idri.requestState;
            
			isAcceptButtonLocked = DungeonManager.RequestState.Accepting == idri.requestState;
			isRequestAccepted = DungeonManager.RequestState.Accepted == idri.requestState;

			_updateRequestWidgetMode();
			_updatePlayerInfo();
		}

		internal void updateAccept(Logic.AcceptedHeroDungeonRequest ahdr)
		{
			if (_mode != Mode.Accept)
			{
				_log.Error("Incorrect widget mode {0}, required {1}", _mode, Mode.Accept);
				return;
			}

			if (_acceptInfo != null && _acceptInfo.acceptedClient != ahdr.info.acceptedClient)
				_clearPlayerData();
			_acceptInfo = ahdr.info;

			_senderHeroId = new Protocol.ObjectId((uint)_acceptInfo.acceptedClient);

			_updateAcceptWidgetMode();
			_updatePlayerInfo();
		}

		private void _updateRequestWidgetMode()
		{
			var dungeonManager = _session.playerData.dungeonManager;
			_acceptButton.Visible = isAcceptRequestButtonVisible;
			// The button is also disabled while the dungeon manager waits on a server reply.
			_acceptButton.Enabled = !isAcceptButtonLocked && !isRequestAccepted && !dungeonManager.waitForServerOperation;
			_acceptButton.TextId = "RMF_HelpBtn";
			_messageText.TextId = "RMF_DungeonRequestMessageText";
			// Sets the army avatar image, the army name and the node name from the request.
			_setInfo(_requestInfo.armyId, _requestInfo.nodeId);
			_messageAcceptedCheckbox.Visible = isRequestAccepted;
			
			_itemTooltip.Enabled = false;
		}

		private void _updateAcceptWidgetMode()
		{
			var dungeonManager = _session.playerData.dungeonManager;
			var giftsManager = _session.playerData.giftsManager;

			_sendButton.Visible = giftsManager.canSendGift(_acceptInfo.acceptedClient);
			_sendButton.Enabled = !giftsManager.waitForServerOperation;
			_sendButton.TextId = "RMF_SendGiftBtn";
			_messageText.TextId = "RMF_DungeonAcceptMessageText";
			GiftMessageWidget.setPlayerGiftImage(_extraMessageImage, _acceptInfo.acceptedClient);

			_setInfo(_acceptInfo.armyId, _acceptInfo.nodeId);

			// Without dungeon info, the method returns before the checkbox and tooltip are
			// touched, so they keep their earlier state.
			var dungeonInfo = dungeonManager.getDungeonInfo(_acceptInfo.nodeId, _acceptInfo.armyId);
			if (dungeonInfo == null)
				return;
			// The checkbox is ticked exactly when a battle can start.
			_messageAcceptedCheckbox.Visible = dungeonInfo.canStartBattle();

			_itemTooltip.Enabled = true;
			if (dungeonInfo.canStartBattle())
			{
				_itemTooltip.ToolTip.TextId = "RMF_DungeonAcceptCanBattleTooltip";
			}
			else
			{
				_itemTooltip.ToolTip.TextId = "RMF_DungeonAcceptProgressTooltip";
				// The progress tooltip gets the accepted request count and the limit, for example
				// 2 and 5.
				_itemTooltip.ToolTip.Format(dungeonInfo.getAcceptedRequests(), dungeonInfo.limitCount);
			}
		}

		private void _setInfo(uint armyId, uint nodeId)
		{
			// An unknown army is logged and returns before the image, army name or node name
			// change.
			var armyTemplate = _session.armiesContainer.getArmy(armyId);
			if (armyTemplate == null)
			{
				_log.ErrorA("Army template {0} not found", armyId);
				return;
			}
			_itemImage.ImageId = _avatarPath + armyTemplate.icon;
			_armyName = armyTemplate.name;

			var node = Location.instance.getNodeDesc(nodeId);
			// A missing node keeps the previous node name.
			if (node != null)
				_nodeName = node.label;
		}

		protected override void updateMessage()
		{
			switch (_mode)
			{
				// The request text takes the player and army. The accept text adds the node name.
				case Mode.Request:
					_messageText.Format(_playerName, _armyName);
					break;
				case Mode.Accept:
					_messageText.Format(_playerName, _armyName, _nodeName);
					break;
			}
		}
	}
}
