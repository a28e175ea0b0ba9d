/*
 * Shows a mail message about a hero collection request accepted by another player, with a button
 * to send that player a gift. updateAccept stores the request, points the inherited sender id at
 * the other player, and refreshes the button, text, item image and tooltip before the player info.
 * The send click reads _acceptInfo, so updateAccept must have run first, and canSendGift is
 * checked again at click time before inventoryHelper sends the gift.
 */
using System;
using Common;
using Logic;
using AI;

namespace Gui
{
	public sealed class CollectionMessageWidget : MailMessageWidget
	{
		private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(CollectionMessageWidget));
		private SharedTypes.AskCollectionItemData _acceptInfo;
		private string _itemName = string.Empty;
		private string _collectionName = string.Empty;

		public CollectionMessageWidget()
		{
			if (typeof(CollectionMessageWidget) == GetType())
				Reset();
		}

		#region overrided methods

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();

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
					if (theWidget == _sendButton && session.playerData.giftsManager.canSendGift(_acceptInfo.clientId))
						session.playerData.inventoryHelper.trySendGift(_acceptInfo);
					break;
			}
		}

		internal void updateAccept(Logic.InventoryHelper.AcceptedHeroCollectionRequest ahcr)
		{
			// When the other player changes, cached player data is cleared first, so details of
			// the previous sender do not remain.
			if (_acceptInfo != null && _acceptInfo.clientId != ahcr.info.clientId)
				_clearPlayerData();
			_acceptInfo = ahcr.info;

			_senderHeroId = new Protocol.ObjectId((uint)_acceptInfo.clientId);

			_updateWidgets();
			_updatePlayerInfo();
		}

		private void _updateWidgets()
		{
			var giftsManager = _session.playerData.giftsManager;

			// The button shows only when a gift may be sent, and stays disabled while the gifts
			// manager waits for the server.
			_sendButton.Visible = giftsManager.canSendGift(_acceptInfo.clientId);
			_sendButton.Enabled = !giftsManager.waitForServerOperation;
			_sendButton.TextId = "RMF_SendGiftBtn";
			_messageText.TextId = "RMF_CollectionAcceptMessageText";
			GiftMessageWidget.setPlayerGiftImage(_extraMessageImage, _acceptInfo.clientId);

			_setInfo(_acceptInfo.itemId, _acceptInfo.collectionTemplateId);
		}

		private void _setInfo(uint itemId, int collectionTemplateId)
		{
			var itemDesc = _session.itemsCollection.getItemDefaults(itemId);
			if (itemDesc == null)
			{
				// On an unknown item the method logs and returns early, so the name, image and
				// tooltip keep their earlier values.
				_log.ErrorA("Item description {0} not found", itemId);
				return;
			}
			_itemName = itemDesc.name;

			string imageId = string.Empty;
			if (itemDesc != null && !string.IsNullOrEmpty(itemDesc.icon))
			{
				// The icon is cut at its first dot and redirected to the avatar folder. For
				// example, "units/knight.png" becomes "textures/units/knight" and then
				// "textures/units_avatars/knight".
				imageId = "textures/" + itemDesc.icon.Substring(0, itemDesc.icon.IndexOf("."));
				if (imageId.StartsWith("textures/units") && !imageId.StartsWith("textures/units_avatars"))
					imageId = imageId.Replace("textures/units", "textures/units_avatars");
			}
			_itemImage.ImageId = imageId;

			_messageAcceptedCheckbox.Visible = false;
			
			_itemTooltip.Enabled = true;
			InventoryHelper.setComponentTooltip(_itemTooltip.ToolTip, itemDesc);
		}

		protected override void updateMessage()
		{
			// The message text is filled with the player name, item name and collection name, in
			// that order.
			_messageText.Format(_playerName, _itemName, _collectionName);
		}
	}
}
