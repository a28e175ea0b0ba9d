/*
 * Shows one incoming castle attack log entry as a mail message. update copies the log and pulls
 * the reward sphere, gold change and Elo delta out of it. It then sets up the send button as a
 * counterattack button, plus the reward image and tooltip. The button is visible only for lost
 * attacks whose log does not disable a counterattack. It is enabled only when no battle is
 * pending, the sender hero is known, the log manager is idle and the static bLockCounterAttack is
 * off. OnUpdate watches that static lock, and a click rechecks the conditions before calling
 * CastleHelper.counterattack.
 */
using System;
using UnityEngine;

using Common;

namespace Gui
{
    public sealed class CastleAttackMessageWidget : MailMessageWidget
    {
        public CastleAttackMessageWidget()
        {
            if (GetType() == typeof(CastleAttackMessageWidget))
            {
                Reset();
            }
        }

        private SharedTypes.HeroCastleAttackLogItem _castleAttackLog;
        /// <summary>
        /// UInt32.MaxValue marks "no reward item"; update resets the id to that value before
        /// scanning resources.
        /// </summary>
        public uint rewardItemId { get; private set; }
        public int rewardItemCount { get; private set; }
        public int moneyChangeCount { get; private set; }
        public float eloRatingDelta { get; private set; }
        /// <summary>
        /// The last value of the static lock seen by this instance; OnUpdate compares against it to
        /// notice changes.
        /// </summary>
        private bool _lastLockState;

        public bool hasRewardItem
        {
            get
            {
                // The literal equals UInt32.MaxValue, the no-reward marker set in update.
                return !(4294967295 == rewardItemId);
            }
        }

        public bool isCounterAttacktButtonLocked
        {
            get
            {
                // Locked while the session waits for a battle to start, or while the sender hero
                // description is missing.
                return _session.waitingForStartBattle || (_senderHeroDesc == null);
            }
        }

		/// <summary>
		/// Static, so one assignment affects every instance; each one refreshes its button on its
		/// next OnUpdate.
		/// </summary>
		public static bool bLockCounterAttack = false;
		public bool isCounterAttackButtonVisible {
			get {
				return !_castleAttackLog.isWin && !_castleAttackLog.disableCounterAttack;
			}
		}

        public void update(Logic.CastleAttackLogManager.IncomingCastleLog icl)
        {
            // Player data is cleared only when the aggressor changes; the same aggressor keeps
            // what was loaded.
            if (_castleAttackLog != null && _castleAttackLog.aggressorHeroId != icl.message.aggressorHeroId)
            {
                _clearPlayerData();
            }
            _castleAttackLog = icl.message;
            _senderHeroId = new Protocol.ObjectId(_castleAttackLog.aggressorHeroId);
            // Reset before scanning, so a log without resources shows no reward item and no money
            // change.
            rewardItemId = UInt32.MaxValue;
            rewardItemCount = 0;
            moneyChangeCount = 0;

            if ((_castleAttackLog.changedResource != null) && (_castleAttackLog.changedResource.Count > 0))
            {
                // If several Sphere or Gold entries exist, the last one of each kind wins.
                foreach (SharedTypes.CastleResource res in _castleAttackLog.changedResource)
                {
                    if (res.resourceType == SharedTypes.CastleStructureResource.Sphere)
                    {
                        rewardItemId = res.uid;
                        rewardItemCount = res.count;
                    }
                    else if (res.resourceType == SharedTypes.CastleStructureResource.Gold)
                    {
                        moneyChangeCount = res.count;
                    }
                }
            }
            eloRatingDelta = (float)icl.message.deltaEloRating;


            _updateWidgetMode();
            _updatePlayerInfo();
        }


        private void _updateWidgetMode()
        {
            _sendButton.TextId = "RMF_CastleLogCounterAttacktBtnText";

            _updateCounterattackButton();
            _messageAcceptedCheckbox.Visible = false;

            string imageId = String.Empty;
            // The image stays empty when there is no reward item, no session, or an item without
            // an icon.
            if (hasRewardItem && (_session != null))
            {
                Loot.ItemDesc itemDesc = _session.itemsCollection.getItemDefaults(rewardItemId);
                if (itemDesc != null && itemDesc != null && !String.IsNullOrEmpty(itemDesc.icon))
                {
                    // Cuts the icon name at its first '.' and prefixes the texture folder.
                    // Example: "units/a.png" becomes "textures/units/a", which the next step
                    // redirects to "textures/units_avatars/a".
                    imageId = "textures/" + itemDesc.icon.Substring(0, itemDesc.icon.IndexOf("."));
                    if (imageId.StartsWith("textures/units") && !imageId.StartsWith("textures/units_avatars"))
                    {
                        imageId = imageId.Replace("textures/units", "textures/units_avatars");
                    }

                    _itemTooltip.ToolTip.TextId = "RMF_CastleLogItem_TooltipText";
                    // The tooltip resolves its parameters through ItemTooltipHelper, using the
                    // itemDesc captured here.
                    _itemTooltip.ToolTip.Context = new ContextKeyResolver(
                        delegate(string theName, ref string theValue, ref bool theResult)
                        {
                            ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
                        });
                }
            }

            // Always assigned, so an image from a previous log is cleared when this one has no
            // reward. updateMessage reads this id into the message.
            _itemImage.ImageId = imageId;
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            if (_lastLockState != bLockCounterAttack)
            {
                _lastLockState = bLockCounterAttack;
                _updateCounterattackButton();
            }
        }
        private void _updateCounterattackButton()
        {
            Logic.CastleAttackLogManager logmanager = _session.playerData.castleAttackLogManager;

            _sendButton.Visible = isCounterAttackButtonVisible;
            // All four conditions must hold for the button to be enabled.
            _sendButton.Enabled = !isCounterAttacktButtonLocked && !logmanager.waitForServerOperation&!bLockCounterAttack;
        }

        protected override void updateMessage()
        {
            if (!_castleAttackLog.isWin)
            {
                _messageText.TextId = "RMF_CastleLogMessageText_Fail";
            }
            else
            {
                _messageText.TextId = "RMF_CastleLogMessageText_Win";
            }

            // A negative change picks the lost-money text. The Elo delta is shown as a rounded
            // absolute value, for example -12.6 shows as 13.
            string countTextId = (moneyChangeCount < 0) ? "RMF_CastleLogMessageText_LostMoney" : "RMF_CastleLogMessageText_AddMoney";

			_messageText.Format (_clanChevron + _playerName, countTextId, moneyChangeCount, _itemImage.ImageId, rewardItemCount, Math.Round(Math.Abs(eloRatingDelta)));

            _updateCounterattackButton();
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            if (_acceptButton != null)
            {
                // Both buttons route to one handler, which tells them apart by widget identity.
                _acceptButton.Listener += onButtonEvent;
            }

            if (_sendButton != null)
            {
                _sendButton.Listener += onButtonEvent;
            }
        }

        public void onButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
        {
            switch (theEvent)
            {
                case ButtonEvent.Click:
                    {
                        // The conditions are rechecked at click time, because the enabled state
                        // only catches up with the static lock on the next OnUpdate.
                        if ((theWidget == _sendButton)
                            && isCounterAttackButtonVisible
                            && !isCounterAttacktButtonLocked
							&& !bLockCounterAttack)
                        {
                            Castle.CastleHelper.counterattack(_castleAttackLog.logId);
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
