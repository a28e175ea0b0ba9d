/*
 * Shows one enemy army on the adventure map next to the player's own army, and lets the player
 * start the battle, buy off the army's cooldown, resurrect or feed their troops, and invite
 * friends. Only one instance exists at a time, held in the static _form. Show activates the form
 * and calls init, which fills the background, enemy avatar, frame, units and loot, then refreshes
 * prices and the cooldown state. While the form is active, hero-description and army-change events
 * re-run these refreshes, so button states follow the session data. Resurrection locks the buttons
 * until the hero update or a failed callback unlocks them.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Common;
using DataStructs;
using Logic;
using Shared;
using SharedTypes;
using Loot;
using Common.Logger;
using AI;
using Goto;

namespace Gui
{
	/// <summary>
	/// Форма информации об армии.
	/// </summary>
	public class ArmyInfoForm : Form
	{
		/// <summary>
		/// Key passed to Manager.Singleton when the form is activated, and also returned by
		/// GetTypeName.
		/// </summary>
		public const string TypeName = "ArmyInfoForm";

		private static Logger _Log = Logger.get(typeof(ArmyInfoForm));

		/// <summary>
		/// Loot entries with this item id are never shown in the loot row.
		/// </summary>
		public const uint EMPTY_LOOT_ITEM_ID = 383138644;

		/// <summary>
		/// Inventory item counted against the feed cost when feeding, and bought through the shop
		/// when there are too few.
		/// </summary>
		private const uint MORALE_FOOD_ITEM_ID = 1000115;

		private static string avatarsPath = "textures/units_avatars/";

		[BindWidget("imgBackground")]
		protected ImageWidget _imgBackground;
		
		[BindWidget("globalCloseBtn")]
		protected ButtonWidget _btnClose;
		
		[BindWidget("btnResurrectArmy")]
		protected ButtonWidget _btnResurrectArmy;
		
		[BindWidget("btnFeedArmy")]
		protected ButtonWidget _btnFeedsArmy;
		
		[BindWidget("btnArmyManager")]
		protected ButtonWidget _btnArmyManager;
		
		[BindWidget("txtRecoveryPrice")]
		protected RichTextWidget _txtRecoveryPrice;
		
		[BindWidget("txtEmenyName")]
		protected RichTextWidget _txtEmenyName;
		
		[BindWidget("txtEmenyLevelValue")]
		protected RichTextWidget _txtEmenyLevelValue;
		
		[BindWidget("txtEmenyLevelText")]
		protected RichTextWidget _txtEmenyLevelText;
		
		[BindWidget("imgEnemyAvatar")]
		protected ImageWidget _imgEnemyAvatar;
		
		[BindWidget("imgEnemyAvatarPlank")]
		protected ImageWidget _imgEnemyAvatarPlank;
		
		[BindWidget("wgtEnemyArmyInfo")]
		protected Widget _wgtEnemy;

		[BindWidget("wgtPlayerArmyInfo")]
		protected ArmyPlayerInfoWidget _wgtPlayerArmyInfo;
		
		[BindWidget("txtLootTitle")]
		protected RichTextWidget _txtLootTitle;

		[BindWidget("wgtLoot")]
		protected Widget _wgtLoot;
		
		[BindWidget("inviteBtn")]
		protected ButtonWidget _inviteButton;

		[BindWidget("inviteBand")]
		protected ImageWidget _inviteBand;

		[BindWidget("doubledExp")]
		protected RichTextWidget _doubledExp;

		[BindWidget("doubledExpBand")]
		protected ImageWidget _doubledExpBand;

		[BindWidget("waitFriends")]
		protected AnimationWidget _waitFriends;

		[BindWidget("btnStartBattle")]
		protected ButtonWidget _btnStartBattle;
		
		[BindWidget("btnBuyBattle")]
		protected ButtonWidget _btnBuyBattle;
		
		[BindWidget("txtWaitTime")]
		protected RichTextWidget _txtWaitTime;

		[BindWidget("btnLeader")]
		protected ButtonWidget _btnLeaderBoard;

		/// <summary>
		/// Sessions-count divisor for the invite-friends prompt; the bound attribute can replace
		/// the default of 5.
		/// </summary>
		[BindAttribute("invite_friends_frequency")]
		private int _inviteFriendsFrequency = 5;

		private uint _sessionId;
		private bool _isDungeon;
		private bool _isPveChallenge;

		/// <summary>
		/// Set in init from the social network API; while false the invite and doubled-experience
		/// widgets stay hidden.
		/// </summary>
		private bool _isX2 = true;
		private ArmyDescription enemyArmyDesc;
		private NodeArmyDescription nodeArmyDesc;
		private HeroDungeonInfo dungeonArmyInfo;

		/// <summary>
		/// Written by _updateRessurectCost and read by _tryRessurectArmy to compare against the
		/// hero's money.
		/// </summary>
		private uint _ressurectMoneyCost;

		/// <summary>
		/// Remembers whether resurrection had a cost, so _unlockUI can restore the button without
		/// recalculating.
		/// </summary>
		private bool _isRessurectAviable;
		private bool _isFeedAviable;
		/// <summary>
		/// Built in OnActivate around _tryRessurectArmy and passed to the money minishop when the
		/// hero cannot pay.
		/// </summary>
		private ResurectArmyAction _ressurectAction;
		
		/// <summary>
		/// Id армии-подземелья.
		/// </summary>
		private uint _dungeonArmyID = uint.MaxValue;

		private LogicSession _session = GameCore.getSession();

		/// <summary>
		/// Stays true for non-dungeon armies; _updateDungeonState clears it when the dungeon battle
		/// cannot start yet.
		/// </summary>
		private bool _isCanStartBattle = true;
		/// <summary>
		/// Remaining cooldown; _checkCooldownArmy sets it to the real remainder, or to zero when
		/// there is no cooldown.
		/// </summary>
		private TimeSpan _cooldownWait = TimeSpan.MinValue;

		/// <summary>
		/// Becomes true after the first start attempt, so the aura-strengthening offer appears only
		/// once per form.
		/// </summary>
		private bool _bTryStartBattle = false;

		/// <summary>
		/// The single live form; OnDeactivate sets it back to null.
		/// </summary>
		private static ArmyInfoForm _form = null;
		public static ArmyInfoForm Form { get { return _form; } private set { _form = value; } }

		/// <summary>
		/// Static, so the invite prompt is offered at most once per run of the game, not once per
		/// form.
		/// </summary>
		private static bool _WasInviteFriendDialogShowed = false;

		/// <summary>
		/// Loot item ids already added to the row, so an item listed in several tables or chance
		/// groups shows only once.
		/// </summary>
		List<uint> _lootBlackList = new List<uint>();

		/// <summary>
		/// Режим информирования.
		/// </summary>
		public enum Mode:int
		{
			/// <summary>
			/// Режим просмотра информации в PvE.
			/// </summary>
			PvE, 

			/// <summary>
			/// Режим просмотра информации в matchmaking.
			/// </summary>
			MatchMaking
		}

		public ArmyInfoForm ()
		{
			// Subclasses skip Reset here.
			if (GetType () == typeof (ArmyInfoForm))
			{
				Reset ();
			}
		}

		public override string GetTypeName ()
		{
			return ArmyInfoForm.TypeName;
		}

		private void _initBack()
		{
			// Keeps only the node background's file name without extension; for example
			// "forest.png" becomes "textures/interface/adventure/backgrounds/forest".
			string back_path = string.Format(
				"textures/interface/adventure/backgrounds/{0}", 
				Path.GetFileNameWithoutExtension(Location.instance.currentNode.background));

			_imgBackground.ImageId = back_path;
		}

		/// <summary>
		/// Returns uint.MaxValue when init has not set an enemy army.
		/// </summary>
		public uint getArmyId()
		{
			uint result = uint.MaxValue;
			if(enemyArmyDesc != null)
			{
				result =enemyArmyDesc.armyId;
			}

			return result;
		}

		public ButtonWidget getStartBattleButton()
		{
			return _btnStartBattle;
		}

		/// <summary>
		/// Fills every part of the form from armyData; OnArmyChanged calls it again on an already
		/// open form. A missing enemy description or army template stops it partway, leaving the
		/// background and flags set but the rest unfilled.
		/// </summary>
		public void init (ArmyNodeWidget.ArmyData armyData)
		{
			if (_session == null || armyData == null)
				return;

			_sessionId = armyData.armyDesc.army.armySessionId;
			_isDungeon = armyData.armyType == ArmyNodeWidget.ArmyData.ArmyType.Dungeon;
			_initBack ();

			// Проверка на то, доступно ли удвоение опыта в соц. сетях.
			SocialNetworkApi api = GameCore.getSocialNetworkApi ();
			// The invite and doubled-experience widgets depend on this flag, which _updateInvites
			// reads.
			this._isX2 = api != null && api.IsSupportedExpX2 ();

			nodeArmyDesc = armyData.armyDesc;
			enemyArmyDesc = armyData.armyDesc.army;

			if (enemyArmyDesc == null)
			{
				Debug.LogError("\nNot found EnemyArmyDescriptor!");
				return;
			}

			ArmyTemplate armyTemplate =_session.armiesContainer.getArmy(enemyArmyDesc.armyId);
			if(armyTemplate == null)
			{
				Debug.LogError("\nNot found army template:" + enemyArmyDesc.armyId);
				return;
			}
			// Only challenge armies keep the leaderboard button; _isPveChallenge then hides the
			// invite button.
			if (armyData.armyType != ArmyNodeWidget.ArmyData.ArmyType.Challenge)
				_btnLeaderBoard.Visible = false;
			else
				this._isPveChallenge = true;

			_txtEmenyLevelValue.Format(Helper.getArmyLevel(enemyArmyDesc));
			_txtEmenyName.Format(armyTemplate.name);

			_imgEnemyAvatar.ImageId = avatarsPath + armyTemplate.icon;

			this._updateRelativePower();

			// The army type picks the frame file suffix; unknown types fall back to "simple".
			string avatarPlank = "textures/interface/army_info/army_ramk_";
			
			switch(armyData.armyType)
			{
			case ArmyNodeWidget.ArmyData.ArmyType.Dungeon:
				avatarPlank += "dungeon";
				// Must be stored before _updateDungeonState, which looks up the dungeon info with
				// this id.
				_dungeonArmyID = armyData.dungeonArmyInfo.armyId;
				_updateDungeonState();
				break;
			case ArmyNodeWidget.ArmyData.ArmyType.Normal:
				avatarPlank += "simple";
				break;
			case ArmyNodeWidget.ArmyData.ArmyType.Quest:
				avatarPlank += "quest";
				break;
			case ArmyNodeWidget.ArmyData.ArmyType.DailyQuest:
				avatarPlank += "daily";
				break;
			case ArmyNodeWidget.ArmyData.ArmyType.StoryQuest:
				avatarPlank += "queststory";
				break;
			case ArmyNodeWidget.ArmyData.ArmyType.Challenge:
				avatarPlank += "challenge";
				break;
			default:
				avatarPlank += "simple";
				break;
			}

			_imgEnemyAvatarPlank.ImageId = avatarPlank;
			
			_fillEnemy(enemyArmyDesc);
			_fillLoot(enemyArmyDesc);

			// Both prices and the cooldown depend on the player's own army, so they are
			// recalculated on every init.
			_updateRessurectCost();
			_updateFeedCost();
			_updateArmyCooldown();
		}

		/// <summary>
		/// Compares the enemy army weight with the player's active army weight and shows the
		/// matching text label.
		/// </summary>
		private void _updateRelativePower()
		{
			this._txtEmenyLevelText.Format(Helper.getArmyWeightTextLabel(
				Helper.getArmyWeight(this.enemyArmyDesc), 
				Helper.getArmyWeight(this._session.playerData.description.activeArmyDescription)));
		}

		/// <summary>
		/// Called on each hero-description update while active. _unlockUI runs before
		/// _updateArmyCooldown, so the cooldown and empty-army rules then override its blanket
		/// enabling of the start button.
		/// </summary>
		public void onUpdateHeroDescription()
		{
			_updatePlayerArmy();
			_unlockUI();
			_updateRessurectCost();
			_updateFeedCost();
			_updateArmyCooldown();
			this._updateRelativePower();
		}

		/* list enemy unit avatar. */
		private void _fillEnemy(ArmyDescription desc)
		{
			ArmyEnemyInfoWidget widget = null;

			LogicSession session = GameCore.getSession();
			if(session != null)
			{
				// Unit stacks are shown only with the army-inspector license and outside the
				// tutorial.
				widget = new ArmyEnemyInfoWidget();
				widget.setShowStacks(session.playerData.checkLicense(Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicenseArmyInspector) && !TutorialManager.Singleton.Started);
				widget.setNpcData(desc);
				
				// Clears the old child first so a repeated init does not stack a second enemy
				// widget.
				_wgtEnemy.RemoveAllChilds();
				_wgtEnemy.AddChild(widget);
			}
		}

		private void _fillLoot(ArmyDescription desc)
		{
			_wgtLoot.RemoveAllChilds();
			// The black list is reset only here, so duplicates are filtered across all loot tables
			// of one army.
			_lootBlackList.Clear();
			
			List<LootTableSimple> loot = desc.loot;
			// With no loot, the title is hidden and the row is left empty.
			if (loot == null || loot.Count == 0)
			{
				_txtLootTitle.Visible = false;
				return;
			}

			_txtLootTitle.Visible = true;
			SizerWidget lootRow = SizerWidget.addAlignedRow(_wgtLoot, delegate(SizerWidget sizer) {
				_addLootItems(sizer, loot);
			});
			// Запрещает перехватывать мышь, чтобы у прокручиваемого виджета родителя работало колесо прокрутки.
			lootRow.setMouseVisibleRecursive(false);
		}

		/// <summary>
		/// Adds one widget per distinct loot item, with its chance normalised to the share of its
		/// table. Nothing is added while the tutorial runs.
		/// </summary>
		private void _addLootItems(SizerWidget sizer, List<LootTableSimple> loot)
		{
			if (TutorialManager.Singleton.Started)
				return;
			SizerItem spacer = null;

			foreach (LootTableSimple single_loot in loot)
			{
				float countingChance = 0;
				// Probability tables divide by a fixed 100; other tables divide by the sum of
				// their group chances.
				if (single_loot.isProbability)
				{
					countingChance = 100.0f;
				}
				else
				{
					foreach (LootTableItemsSimple item in single_loot.chances)
					{
						countingChance += item.chance;
					}
				}

				foreach (LootTableItemsSimple item in single_loot.chances)
				{
					foreach (LootTableRecSimple prodItem in item.items)
					{
						//не показываем предметы лута, которые были уже показаны
						if (_lootBlackList.Contains(prodItem.id) || prodItem.id == EMPTY_LOOT_ITEM_ID)
							continue;

						_lootBlackList.Add(prodItem.id);
						// For example, groups with chances 30 and 10 give countingChance 40, so an
						// item in the 30 group gets 0.75. In a probability table a chance of 25
						// gives 0.25. When the sum is 0, the raw chance is kept, which avoids
						// dividing by zero.
						float itemChance = item.chance;
						if (countingChance > 0)
						{
							itemChance /= countingChance;
						}
						LootItemWidget newItemWidget = new LootItemWidget();
						newItemWidget.setItem(itemChance, prodItem, false, single_loot.isProbability, single_loot.countScaleBy);
						// Each loot widget sends its mouse events to OnLootItemEvent.
						newItemWidget.Listener += OnLootItemEvent;
						sizer.AddChild(newItemWidget).SetFlexible(false);
					}
				}

			} // foreach(LootTableSimple single_loot in loot

			if (spacer != null)
			{
				spacer.SetWidth(0);
			}
		}

		/// <summary>
		/// Forwards mouse events from loot widgets to the form's own mouse handlers. The parameters
		/// are cast to KeyCode, Geom2d.Vector and int, so the widget must send them in that order.
		/// </summary>
		public void OnLootItemEvent(LootItemWidget theWidget, 
					LootItemWidget.LootItemEvent theEvent, 
					object theParam1, 
					object theParam2,
					object theParam3)
		{
			switch( theEvent )
			{
				case LootItemWidget.LootItemEvent.MouseEnter:
				{
					MouseEnter();
				} break;
				case LootItemWidget.LootItemEvent.MouseLeave:
				{
					MouseLeave();
				} break;
				case LootItemWidget.LootItemEvent.MouseDown:
				{
					MouseButtonDown((KeyCode)theParam1, (Geom2d.Vector)theParam2);
				} break;
				case LootItemWidget.LootItemEvent.MouseClick:
				{
					MouseButtonClick((KeyCode)theParam1, (Geom2d.Vector)theParam2, (int)theParam3);
				} break;
			}
		}

		/// <summary>
		/// Static entry point so other code can refresh invites without holding the form; it does
		/// nothing when no form is open.
		/// </summary>
		public static void updateInvites()
		{
			if (_form != null)
				_form._updateInvites();
		}

		private void _updateInvites()
		{
			if (_session == null)
				return;
			
			// The invite band and the doubled-experience band exclude each other: the first shows
			// when doubledRewardCount is 0, the second when it is above 0.
			_inviteButton.Visible = _isX2 && !TutorialManager.Singleton.Started && !this._isPveChallenge;
			_inviteBand.Visible = _inviteButton.Visible && _session.playerData.description.doubledRewardCount == 0;
			_doubledExpBand.Visible = _inviteButton.Visible && _session.playerData.description.doubledRewardCount > 0;
			// While waiting for friends, the counter is hidden and the waiting animation plays
			// instead.
			_doubledExp.Visible = _doubledExpBand.Visible && !_session.waitForFriends;
			_doubledExp.Format(_session.playerData.description.doubledRewardCount);
			_waitFriends.Visible = _session.waitForFriends;
			if (_waitFriends.Visible)
				_waitFriends.Start();
			else
				_waitFriends.Stop();
		}

		/// <summary>
		/// Runs only for dungeon armies that have dungeon info. It switches the start button
		/// between starting the battle and expanding the army, and _tryStartBattle follows the same
		/// flag.
		/// </summary>
		private void _updateDungeonState()
		{
			dungeonArmyInfo = _session.playerData.dungeonManager.getDungeonInfo(
				nodeArmyDesc.nodeId, _dungeonArmyID);
			
			if(dungeonArmyInfo == null || _isDungeon == false)
				return;
			
			_isCanStartBattle = dungeonArmyInfo.canStartBattle();
			if(_isCanStartBattle)
			{
				_btnStartBattle.TextId = "AIF_StartBattle";
			}
			else
			{
				_btnStartBattle.TextId = "AIF_ExpandArmy";
			}
		}

		/// <summary>
		/// Gets the gold cost of resurrecting creatures up to the current leadership. It enables
		/// the button and shows the price only when the cost is above zero, and returns that same
		/// condition.
		/// </summary>
		private bool _updateRessurectCost()
		{
			List<SharedTypes.ArmyStoreDescription> creatures;
			ResurrectHelper.calculateFitCurrentLeadershipCost(this._session.playerData.description, out creatures, out this._ressurectMoneyCost);
			this._txtRecoveryPrice.Format(this._ressurectMoneyCost);

			bool bShowPrice = false;
			if(this._ressurectMoneyCost > 0)
			{
				this._btnResurrectArmy.Enabled = this._isRessurectAviable = true;
				this._btnResurrectArmy.ToolTip.Format("AIF_ResurrectToolTipText");
				bShowPrice = true;
			}
			else
			{
				this._btnResurrectArmy.Enabled = this._isRessurectAviable = false;
				this._btnResurrectArmy.ToolTip.Format("AIF_ResurrectEmptyToolTipText");
			}

			this._txtRecoveryPrice.Visible = bShowPrice;

			return bShowPrice;
		}

		/// <summary>
		/// Adds the tier feed cost of each active-army stack whose morale is below its tier
		/// maximum. Stacks whose unit is not found are skipped, and stacks already at maximum
		/// morale cost nothing.
		/// </summary>
		private long _calculateFeedCost()
		{
			HeroDescription heroDescription = this._session.playerData.description;
			
			long allMoneyCost = 0;
			
			foreach (StackDescription stack in heroDescription.activeArmyDescription.stacks)
			{
				ArmyUnit unit = DataStructs.ArmyUnit.getDescByCreatureId(stack.creature_id);
				if (unit == null)
					continue;
				// Current and maximum morale both take the hero's maxMoralAbsModifier, so the
				// comparison uses the same modifier on both sides.
				float currentMoral = this._session.playerData.description.listMoralCreatures.getCreatureMoral(stack.creature_id, heroDescription.impacts.maxMoralAbsModifier);
				float maxMoral = Logic.BaseCoefficients.getMaxCreatureMoralByTier(unit.tier, (float)heroDescription.impacts.maxMoralAbsModifier);
				if (currentMoral < maxMoral)
				{
					allMoneyCost += Logic.BaseCoefficients.getFeedCreatureMoralCostByTier(unit.tier);
				}
			}

			return allMoneyCost;
		}

		/// <summary>
		/// Enables feeding only when some stack needs it, and puts the total cost into the tooltip.
		/// </summary>
		private bool _updateFeedCost()
		{
			long allMoneyCost = this._calculateFeedCost();

			bool bResult = false;
			if(allMoneyCost > 0)
			{
				this._btnFeedsArmy.Enabled = this._isFeedAviable = true;
				this._btnFeedsArmy.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("AIF_FeedToolTip", allMoneyCost);
				bResult = true;
			}
			else
			{
				this._btnFeedsArmy.Enabled = this._isFeedAviable = false;
				this._btnFeedsArmy.ToolTip.TextId = "AIF_FeedEmptyToolTipText";
			}

			return bResult;
		}

		/// <summary>
		/// Returns true while the node army's cooldown is still running by server time. It also
		/// sets up the buy button, which shows the reset item's price, or is disabled with a locked
		/// text when the shop has no reset item.
		/// </summary>
		private bool _checkCooldownArmy()
		{
			DateTime serverTime = this._session.serverTime;
			
			// cooldownTime is stored in DateTime binary form, so FromBinary decodes it.
			DateTime cooldownTime = DateTime.FromBinary(this.nodeArmyDesc.cooldownTime);
			if (cooldownTime > serverTime)
			{
				_cooldownWait = cooldownTime.Subtract(serverTime);
					
				ItemForCredits2 resetArmyItemShopData = ShopHelper.getPremiumShopItem((uint)GameCore.getSession().baseCoefficients.armyResetCooldownItemId);
				if (resetArmyItemShopData == null)
				{
					this._btnBuyBattle.TextId = "AIF_BattleLockedByCooldown";
					this._btnBuyBattle.Enabled = false;
				}
				else
				{
					this._btnBuyBattle.Format("AIF_BuyBattleImage", 
					                         Logic.ShopHelper.getPriceIconId(resetArmyItemShopData.credits, true),
					                         resetArmyItemShopData.actualPrice);
					this._btnBuyBattle.Enabled = true;
				}
				return true;
			}
			_cooldownWait = new TimeSpan(0, 0, 0, 0, 0);
			return false;
		}

		/// <summary>
		/// Returns true only while the army is on cooldown; _tryUnlockArmy relies on this. When on
		/// cooldown, the buy button and wait text replace the start button. Otherwise start is
		/// enabled only if the army is not empty and no battle start is already pending.
		/// </summary>
		private bool _updateArmyCooldown()
		{
			_updateInvites();

			if (this._checkCooldownArmy())
			{
				this._parseWaitTime();

				this._btnBuyBattle.Visible = this._txtWaitTime.Visible = true;
				this._btnStartBattle.Visible = false;

				return true;
			}
			else
			{
				this._btnBuyBattle.Visible = this._txtWaitTime.Visible = false;
				this._btnStartBattle.Visible = true;

				//tooltip must be replaced by new if the tutorial status will change
				if(this._session.isEmptyArmy())
					this._btnStartBattle.ToolTip.TextId = "AS_StartBattleNoArmyTip";
				else
					this._btnStartBattle.ToolTip.TextId = "AS_StartBattlePVETip";

				this._btnStartBattle.Enabled = !this._session.waitingForStartBattle && !this._session.isEmptyArmy();
			}

			return false;
		}

		/// <summary>
		/// Picks a text by the size of the remaining time. For example, 90 minutes gives TotalHours
		/// 1.5, so the hour text is formatted with Hours 1 and Minutes 30. 26 hours gives the day
		/// text with 1, 2, 0.
		/// </summary>
		private void _parseWaitTime()
		{
			if(this._cooldownWait.TotalMinutes < 1.0)
			{
				this._txtWaitTime.TextId = "AIF_WaitTime_LessMinute";
			}
			else if(this._cooldownWait.TotalMinutes >= 1.0 && this._cooldownWait.TotalHours < 1.0)
			{
				this._txtWaitTime.TextId = "AIF_WaitTime_WithInAnHour";
				this._txtWaitTime.Format(this._cooldownWait.Minutes);
			}
			else if(this._cooldownWait.TotalHours >= 1.0 && this._cooldownWait.TotalDays < 1.0)
			{
				this._txtWaitTime.TextId = "AIF_WaitTime_MoreOneHour";
				this._txtWaitTime.Format(this._cooldownWait.Hours, this._cooldownWait.Minutes);
			}
			else if(this._cooldownWait.TotalDays >= 1.0)
			{
				this._txtWaitTime.TextId = "AIF_WaitTime_MoreOneDay";
				this._txtWaitTime.Format(this._cooldownWait.Days, this._cooldownWait.Hours, this._cooldownWait.Minutes);
			}
		}

		private void _updatePlayerArmy()
		{
			this._wgtPlayerArmyInfo.InvalidateData();
		}

		/// <summary>
		/// Opens the form and initialises it. If a form is already open, it closes it and calls
		/// itself again, which creates a new form only once OnDeactivate has cleared _form.
		/// </summary>
		public static void Show (ArmyNodeWidget.ArmyData armyData)
		{
			if (armyData == null)
				return;
			
			if (_form == null)
			{
				_form = Manager.Singleton.ActivateForm (ArmyInfoForm.TypeName, true) as ArmyInfoForm;
				if (_form != null)
				{
					_form.init (armyData);
					GotoManager.instance.onShowArmyInfoForm(_form);
				}
				else
				{
					_Log.Error ("ArmyInfoForm: create falture!");
				}
			}
			else
			{
				close();
				Show(armyData);
			}
		}

		/// <summary>
		/// True if any stack's morale is at or below its tier minimum; starting a battle then asks
		/// for confirmation first.
		/// </summary>
		private bool _armyHasMinMorality()
		{
			HeroDescription heroDescription = this._session.playerData.description;

			foreach (StackDescription stack in heroDescription.activeArmyDescription.stacks)
			{
				ArmyUnit unit = DataStructs.ArmyUnit.getDescByCreatureId(stack.creature_id);
				if (unit == null)
					continue;
				float currentMoral = this._session.playerData.description.listMoralCreatures.getCreatureMoral(stack.creature_id, heroDescription.impacts.maxMoralAbsModifier);
				if (currentMoral <=  Logic.BaseCoefficients.getMinCreatureMoralByTier(unit.tier))
				{
					return true;
				}
			}
			
			return false;
		}

		public override void OnButtonEvent (ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent (theButton, theEvent, theParam);
			
			if (theEvent == ButtonEvent.Click)
			{
				if (_btnClose == theButton)
				{
					close ();
				}

				else if (theButton == _btnLeaderBoard)
				{
					PVEChallenegeForm.Show();
				}

				else if (theButton == _inviteButton)
				{
					InviteFriendForm.inviteFriends();
				}
				else if (theButton == _btnStartBattle)
				{
					// With low morale, the battle starts only after the player confirms with the
					// Param2 (YES) button; any other answer does nothing.
					if(_armyHasMinMorality())
					{
						InfoMessageForm messageForm = InfoMessageForm.show();
						messageForm.setTitle("PMP_Tooltip_StartBattleWithLowMorality");
						messageForm.setText("MT_StartBattleWithLowMor");
						InfoMessageForm.DialogMode dialogMode = InfoMessageForm.DialogMode.YesNo;
						InfoMessageForm.BackType backType = InfoMessageForm.BackType.Princess;
						messageForm.init(dialogMode, backType, delegate(InfoMessageForm.InfoButton button)
						{
							if (button == InfoMessageForm.InfoButton.Param2) // YES
							{
								GotoManager.instance.onClickStartBattleArmyInfoForm();
								_tryStartBattle();
							}
						}, null);
					}
					else
					{
						GotoManager.instance.onClickStartBattleArmyInfoForm();
						_tryStartBattle();
					}
				}
				else if (theButton == _btnBuyBattle)
				{
					_tryUnlockArmy();
				}
				else if (theButton == _btnArmyManager)
				{
					if (null != Location.instance && Location.instance.form != null)
					{
						Location.instance.form.onArmyManagerButtonClick();
					}
				}
				else if (theButton == _btnResurrectArmy)
				{
					this._tryRessurectArmy();
				}
				else if (theButton == _btnFeedsArmy)
				{
					// Feed cost is compared with the count of the morale food item, so the cost is
					// paid in that item. Each non-null stack is sent with a count of 1.
					ulong money = (ulong)this._calculateFeedCost();
					ulong haveMoney = this._session.playerData.inventoryHelper.countItems(MORALE_FOOD_ITEM_ID);
					if (money <= haveMoney)
					{
						//decrease item count
						HeroDescription heroDescription = this._session.playerData.description;
						this._session.armyManager.onFeedCreatures(heroDescription.activeArmyDescription.stacks
								.Where(stack => stack != null)
								.Select(stack => new ArmyStoreDescription(stack.creature_id, 1))
								.ToList());							
					}
					else
					{
						//buy item
						this._tryBuyItem();
					}
				}
			}
		}

		/// <summary>
		/// Buys the morale food item through the shop. WorkshopForm.IsLocked prevents a second
		/// purchase from starting while one is open.
		/// </summary>
		private void _tryBuyItem()
		{
			if (WorkshopForm.IsLocked)
				return;
			
			if (_session == null)
				return;
			
			ItemDesc itemDesc = this._session.itemsCollection.getItemDefaults(MORALE_FOOD_ITEM_ID);
			ItemForCredits2 shopItem = Logic.ShopHelper.getPremiumShopItem(MORALE_FOOD_ITEM_ID);
			if (itemDesc == null || shopItem == null)
				return;
			
			WorkshopForm.IsLocked = true;
			
			SimpleItemMallTradeTask task = new SimpleItemMallTradeTask();
			this._session.addTask(task);
			task.itemDesc = itemDesc;
			task.shopItem = shopItem;
			// Releases the lock on every final state, so a canceled or failed trade does not keep
			// purchases blocked.
			task.stateChanged += delegate(TradeTask.State newState)
			{
				switch(newState)
				{
				case TradeTask.State.Completed:
				case TradeTask.State.Canceled:
				case TradeTask.State.Failed:
					WorkshopForm.IsLocked = false;
					break;
				}
			};
		}

		/// <summary>
		/// Recalculates the cost first, so a stale zero or changed price is not acted on. If the
		/// hero has too little money, it opens the minishop with _ressurectAction. Otherwise it
		/// locks the UI and sends the request.
		/// </summary>
		private void _tryRessurectArmy()
		{
			if(this._updateRessurectCost())
			{
				HeroDescription heroDescription = this._session.playerData.description;
				if (heroDescription.money < this._ressurectMoneyCost)
				{
					GameMoneyMinishopForm.show(this._ressurectAction);
				}
				else
				{
					this._lockUI();
					this._session.serverLocation.resurrectCreaturesFitCurrentLeadership(this.OnRessurectCallback);
				}
			}
		}

		/// <summary>
		/// Proceeds only while the cooldown is still running. It builds a trade task for the
		/// cooldown-reset item, tied to this army template and the global id of the current node.
		/// </summary>
		private void _tryUnlockArmy()
		{
			if (this._updateArmyCooldown())
			{
				uint armyTemplateId = (uint)this.enemyArmyDesc.armyId;
				uint nodeId = Logic.PlayerPersistentData.getGlobalNodeId(this._session.location.uid, this._session.location.currentNode.uid);
				
				ItemForCredits2 resetArmyItemShopData = ShopHelper.getPremiumShopItem((uint)GameCore.getSession().baseCoefficients.armyResetCooldownItemId);
				if (resetArmyItemShopData == null)
				{
					return;
				}
				
				ItemDesc itemDesc = GameCore.getSession().itemsCollection.getItemDefaults((uint)GameCore.getSession().baseCoefficients.armyResetCooldownItemId);
				if (itemDesc == null)
				{
					_Log.Error("OnResetNodeArmyCallback error: itemDesc == null!");
					return;
				}
				
				ArmyCooldownTradeTask task = new ArmyCooldownTradeTask();
				GameCore.getSession().addTask(task);
				task.itemDesc = itemDesc;
				task.shopItem = resetArmyItemShopData;
				task.globalNodeId = nodeId;
				task.armyTemplateId = armyTemplateId;
			}
		}

		#region ui lock manipulations when LogicQuery's in work
		/// <summary>
		/// Disables the actions that could conflict with a running resurrect request.
		/// </summary>
		private void _lockUI()
		{
			this._btnClose.Enabled = false;
			this._btnArmyManager.Enabled = false;
			this._btnStartBattle.Enabled = false;
			this._btnBuyBattle.Enabled = false;
			this._btnResurrectArmy.Enabled = false;
		}

		/// <summary>
		/// Restores the buttons. Resurrect goes back to its last computed availability instead of
		/// being enabled blindly.
		/// </summary>
		private void _unlockUI()
		{
			this._btnClose.Enabled = true;
			this._btnArmyManager.Enabled = true;
			this._btnStartBattle.Enabled = true;
			this._btnBuyBattle.Enabled = true;
			this._btnResurrectArmy.Enabled = this._isRessurectAviable;
		}
		#endregion ui lock manipulations when LogicQuery's in work

		/// <summary>
		/// Only a non-Ok result unlocks here; on success the buttons stay locked until the next
		/// hero-description update calls _unlockUI.
		/// </summary>
		private void OnRessurectCallback(int result, int status)
		{
			Common.Helper.ResurrectStatus resurrectStatus = (Common.Helper.ResurrectStatus)result;
			if (resurrectStatus != Helper.ResurrectStatus.Ok)
			{
				this._unlockUI();
			}
		}

		/// <summary>
		/// Dungeon armies that cannot start yet open the friends form instead. Otherwise the start
		/// runs in stages: the aura-strengthening offer on the first try, then a power-rune
		/// question, then a plain start. Each path that sends the start also closes the form.
		/// </summary>
		private void _tryStartBattle()
		{
			if (this._session == null)
				return;
		
			if (_isCanStartBattle)
			{
				Helper.ArmyPower enemyPower = Helper.getArmyRelativePower(
					Helper.getArmyWeight(this.enemyArmyDesc), 
					Helper.getArmyWeight(this._session.playerData.description.activeArmyDescription));
					
				bool is_success = false;
				
				// Покозываем форму ускорители, если подходящие условия. (Нужно делать в 2 стадии, сразу проверить пользователю не дадим!)
				if (!this._bTryStartBattle)
				{
					ActivateAuraStrengtheningForm ascForm = ActivateAuraStrengtheningForm.show(enemyPower, newActive =>
					                                                                            {
						if (newActive)
						{
							_session.sendStartBattleWithArmy (_sessionId, _isDungeon, true);
							close ();
						}
					});
					
					// If the aura form opened, its callback decides the start and the code below
					// is skipped. If it returned null, the flow falls through to the rune check.
					is_success = (ascForm != null);
				}
				
				if (!is_success)
				{
					LogicSession session = GameCore.getSession ();
					
					HeroDescription heroDescription = session.playerData.description;
					
					// Asks about the power rune only when one is equipped and the enemy's relative
					// power reaches the configured minimum. Yes sends the start with true, No
					// sends it with false.
					if (heroDescription.runesData.powerRuneItemId != null && heroDescription.runesData.powerRuneItemId.data != uint.MaxValue &&
					    (uint)enemyPower >= session.baseCoefficients.powerRune_minArmyPower)
					{
						InfoMessageTask messageTask = new InfoMessageTask (
							InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess, delegate(InfoMessageForm.InfoButton result)
							{
							if (result == InfoMessageForm.InfoButton.Param2) // YES
						{
							_session.sendStartBattleWithArmy (_sessionId, _isDungeon, true);
							ArmyInfoForm.close ();
						}
						else
						{
							_session.sendStartBattleWithArmy (_sessionId, _isDungeon, false);
							ArmyInfoForm.close ();
						}
						});
						
						messageTask.setTitle ("AAST_UseTitle");
						messageTask.setText ("AAST_UseContent");
						
						GameCore.getSession ().addTask (messageTask);
					}
					else
					{
						_session.sendStartBattleWithArmy (_sessionId, _isDungeon, false);
						close ();
					}
				}
			}
			else if (_isDungeon)
			{
				GotoManager.instance.onShowDungeonFriendsForm(DungeonFriendsForm.Show (dungeonArmyInfo));
			}
			
			// Set even when nothing was sent, so a second click skips the aura offer.
			this._bTryStartBattle = true;
		}

		/// <summary>
		/// Обработчик события армии игрока.
		/// </summary>
		/// <param name="normalArmies">Обычные армии.</param>
		/// <param name="dungeonArmies">Армии подземелий.</param>
		public void OnArmyChanged(List<NodeArmyDescription> normalArmies, List<NodeArmyDescription> dungeonArmies)
		{
			List<NodeArmyDescription> nodeArmyDescriptions = this._isDungeon ? dungeonArmies : normalArmies;
			if (nodeArmyDescriptions != null)
			{
				// Находим точно такую же армию в списке соответствующего типа (обычный или подземелья).
				NodeArmyDescription updatedNodeArmyDesc = nodeArmyDescriptions.Find(army => 
				                                                                    army.nodeId == this.nodeArmyDesc.nodeId && 
				                                                                    army.army.armyId == this.nodeArmyDesc.army.armyId);
				if (updatedNodeArmyDesc != null)
				{
					init(new ArmyNodeWidget.ArmyData(updatedNodeArmyDesc));
				}
				else
				{
					_Log.Error("Failed to find updated NodeArmyDescription for army {0}.", this.nodeArmyDesc.army.armyId);
				}
			}
			else
			{
				_Log.Error("NodeArmyDescription for army {0} does not exist any more.", this.nodeArmyDesc.army.armyId);
			}
		}

		private void _subscribeOnArmyChange()
		{
			this._session.armiesChanged += this.OnArmyChanged;
		}

		private void _unsubscribeOnArmyChange()
		{
			this._session.armiesChanged -= this.OnArmyChanged;
		}

		/// <summary>
		/// Deactivates whatever form _form holds; Show relies on this to replace an open form.
		/// </summary>
		public static void close ()
		{
			Manager.Singleton.DeactivateForm (ArmyInfoForm._form);
		}

		/// <summary>
		/// Keyboard input is ignored while the tutorial runs.
		/// </summary>
		public override void KeyDown (KeyCode key)
		{
			if (!TutorialManager.Singleton.Started)
			{
				base.KeyDown (key);
			}
		}

		#region Overrides

		public override void OnActivate ()
		{
			base.OnActivate ();
			// Paired with the removals in OnDeactivate, so handlers are attached only while the
			// form is active.
			this._session.heroDescUpdated += this.onUpdateHeroDescription;

			this._ressurectAction = new ResurectArmyAction(q => this._tryRessurectArmy());
			this._subscribeOnArmyChange();

			this._tryShowInviteFriendDialog();
		}

		public override void OnDeactivate ()
		{
			this._session.heroDescUpdated -= this.onUpdateHeroDescription;

			this._unsubscribeOnArmyChange();
			// Cleared so Show creates a new form next time, and so updateInvites ignores the
			// closed one.
			_form = null;
			base.OnDeactivate();
		}
		
		#endregion
		
		/// <summary>
		/// Adds the invite-friends message task at most once per run, and only when the stored
		/// sessions count is a multiple of _inviteFriendsFrequency and the social API supports
		/// invites. For example, with frequency 5, session 10 shows it and session 7 does not.
		/// </summary>
		public void _tryShowInviteFriendDialog()
		{
			if (_WasInviteFriendDialogShowed)
				return;

			if (GameSettings.GetIntOption(GameSettings.Options.SESSIONS_COUNT)%this._inviteFriendsFrequency != 0)
				return;

			SocialNetworkApi api = GameCore.getSocialNetworkApi ();
			if (api == null || !api.IsSupportedInvite())
				return;

			GameCore.getSession().addTask(new ShowInviteFriendMsgTask());
			_WasInviteFriendDialogShowed = true;
		}
	}
}
