/*
 * Maps a form type name string to a newly built form instance and never produces widgets.
 * CreateForm first tries a switch over constant TypeName values. In its default branch it runs a
 * chain of checks in order and returns on the first match: PackOpen, BattleResultForm,
 * ValorMedalForm and Invite50FriendsForm each decide through their own isSupportedForm and receive
 * the name in their constructor, and MigrationForm matches any name that starts with its TypeName.
 * A name that matches nothing yields null, and the shared Singleton instance holds no state.
 */
using System;

using Common.Logger;

namespace Gui
{
	/// <summary>
	/// Keeps no fields, and every successful call builds a new object, so two requests for the same
	/// name return two separate forms.
	/// </summary>
	public class UserFormFactory : IFactory
	{
		/// <summary>
		/// Shared instance for callers; because the class has no fields, sharing it carries nothing
		/// from one call to the next.
		/// </summary>
		public static readonly UserFormFactory Singleton = new UserFormFactory();

		/// <summary>
		/// Widget creation is not handled here: this returns null for every input.
		/// </summary>
		public Widget CreateWidget(string theTypeName, string theAlias)
		{
			return null;
		}

		/// <summary>
		/// Returns a new form for theTypeName, or null when no branch matches. For example,
		/// WaitingForm.TypeName ("waiting_form") hits its switch case and returns a new
		/// WaitingForm. "ValorMedalFormLarge" has no case, so it falls to the default branch,
		/// passes ValorMedalForm.isSupportedForm and becomes new
		/// ValorMedalForm("ValorMedalFormLarge"), which sets Large mode.
		/// </summary>
		public Form CreateForm(string theTypeName, string theAlias)
		{
			// C# case labels must be compile-time constants, so a form can be added here only if
			// its TypeName is a const; names that must be tested at runtime belong in the default
			// chain. Two case labels with the same value do not compile, so duplicate constants
			// are caught at build time.
			switch(theTypeName)
			{
					case SteamDlcForm.TypeName:
							return new SteamDlcForm();
					case ActivateAuraStrengtheningForm.TypeName:
							return new ActivateAuraStrengtheningForm();
					case HelpClanProgressForm.TypeName:
							return new HelpClanProgressForm();
					case ClanProgressForm.TypeName:
							return new ClanProgressForm();
					case ClanMessageForm.TypeName:
							return new ClanMessageForm();
					case AvocadoAppRatingForm.TypeName:
							return new AvocadoAppRatingForm();
					case TextEventForm.TypeName:
							return new TextEventForm();
					case HelpRaidForm.TypeName:
							return new HelpRaidForm();
					case CaptchaForm.TypeName:
							return new CaptchaForm();
					case MinishopGoodsForRealForm.TypeName:
						return new MinishopGoodsForRealForm();

					case GameMoneyMinishopForm.TypeName:
						return new GameMoneyMinishopForm();
					case TacticBookMinishopForm.TypeName:
						return new TacticBookMinishopForm();
					case LicenseMinishopForm.TypeName:
						return new LicenseMinishopForm();
					case InventoryForm.TypeName:
						return new InventoryForm();
					case BoosterForm.TypeName:
						return new BoosterForm();
					case LotteryBoxForm.TypeName:
						return new LotteryBoxForm();
					case RoyalSupportForm.TypeName:
						return new RoyalSupportForm();
					case LevelUpForm.TypeName:
						return new LevelUpForm();
					case InfoMessageForm.TypeName:
						return new InfoMessageForm();
					case DailyRewardForm.TypeName:
						return new DailyRewardForm();
					case SeekingRatedMatchForm.TypeName:
						return new SeekingRatedMatchForm();
					case StartBattleTimerForm.TypeName:
						return new StartBattleTimerForm();
					case MailForm.TypeName:
						return new MailForm();
					case InviteFriendForm.TypeName:
						return new InviteFriendForm();
					case DungeonFriendsForm.TypeName:
						return new DungeonFriendsForm();
					case WorkshopForm.TypeName:
						return new WorkshopForm();
					case CrystalMinishopForm.TypeName:
						return new CrystalMinishopForm();
					case RateusMessageForm.TypeName:
						return new RateusMessageForm();
					case LoginForm.TypeName:
						return new LoginForm();
					case EulaForm.TypeName:
						return new EulaForm();
					case ArmyInfoForm.TypeName:
						return new ArmyInfoForm();
					case SpecialOfferForm.TypeName:
						return new SpecialOfferForm();
					case NodeShopForm.TypeName:
						return new NodeShopForm();
					case WaitingForm.TypeName:
						return new WaitingForm();
					case DisconnectDialogForm.TypeName:
		        		return new DisconnectDialogForm();
					case RedBrilliantForm.TypeName:
						return new RedBrilliantForm();

					case ClanEditForm.TypeName:
						return new ClanEditForm();
					case ClanInfoForm.TypeName:
		        		return new ClanInfoForm();
					case ClanSettingsForm.TypeName:
		        		return new ClanSettingsForm();
					case ClanSubchallengeResultsForm.TypeName:
		        		return new ClanSubchallengeResultsForm();
					case ClanChallengeMessageForm.TypeName:
							return new ClanChallengeMessageForm();

					case BanChatForm.TypeName:
						return new BanChatForm();
					case FoodsStackForm.TypeName:
						return new FoodsStackForm();
					case PVEChallenegeForm.TypeName:
						return new PVEChallenegeForm();
					case PremiumLicenseShopSpecialForm.TypeName:
						return new PremiumLicenseShopSpecialForm();
					case PremiumLicenseShopForm.TypeName:
						return new PremiumLicenseShopForm();

					// Reached for every name without a constant case. The tests below run top to
					// bottom and the first match wins, so a name accepted by
					// PackOpen.isSupportedForm never reaches any later test. An entry added after
					// the MigrationForm prefix test is never reached for names that start with
					// that prefix.
					default:
						// PackOpen decides by its own isSupportedForm and is handed the matched
						// name, so one class covers every name it accepts.
						if (PackOpen.isSupportedForm(theTypeName))
						{
							return new PackOpen(theTypeName);
						}
						if (theTypeName == TestForm.TypeName)
	            		{
	                		return new TestForm();
	            		}
						else if (theTypeName == TestScrollForm.TypeName)
						{
							return new TestScrollForm();
						}
						else if (theTypeName == TestPanel.TypeName)
						{
							return new TestPanel();
						}
						else if (theTypeName == TestPanelForm.TypeName)
						{
							return new TestPanelForm();
						}
						else if (theTypeName == TestChatForm.TypeName)
						{
							return new TestChatForm();
						}
						else if (theTypeName == TestListViewForm.TypeName)
						{
							return new TestListViewForm();
						}
						else if (theTypeName == TestAudioForm.TypeName)
						{
							return new TestAudioForm();
						}
						else if(theTypeName == TestParticleEmitterForm.TypeName) {
							return new TestParticleEmitterForm();
						}
	            		else if (theTypeName == UnitFullInfoForm.TypeName)
	            		{
	                		return new UnitFullInfoForm();
	            		}
	            		else if (theTypeName == UnitInfoTooltipForm.TypeName)
	            		{
	                		return new UnitInfoTooltipForm();
	            		}
	            		else if (theTypeName == UnitInfoSmallTooltipForm.TypeName)
	            		{
	                		return new UnitInfoSmallTooltipForm();
	            		}
						else if (theTypeName == UnitInfoPreDmgTooltipForm.TypeName)
						{
							return new UnitInfoPreDmgTooltipForm();
						}
	            		else if (theTypeName == PawnInfoTooltipForm.TypeName)
	            		{
	                		return new PawnInfoTooltipForm();
	            		}
						else if (theTypeName == InviteRequestForm.TypeName)
	            		{
	                		return new InviteRequestForm();
	            		}
	            		else if (theTypeName == ArenaForm.TypeName)
	            		{
	                		return new ArenaForm();
	            		}
						else if(BattleResultForm.isSupportedForm(theTypeName))
						{
							return new BattleResultForm(theTypeName);
						}
	            		else if (theTypeName == TestWidgetForm.TypeName)
	            		{
	                		return new TestWidgetForm();
	            		}
	            		else if (theTypeName == BuyForm.TypeName)
	            		{
	                		return new BuyForm();
	            		}
						else if (theTypeName == AdventurePanel.TypeName)
						{
							return new AdventurePanel();
						}
						else if (theTypeName == LoadingForm.TypeName)
	            		{
	                		return new LoadingForm();
	            		}
	            		else if (theTypeName == SimpleMessageBox.TypeName)
	            		{
	                		return new SimpleMessageBox();
	            		}
						else if (theTypeName == ActorDialogForm.TypeName)
						{
							return new ActorDialogForm();
						}
						else if (theTypeName == QuestJournalForm.TypeName)
						{
							return new QuestJournalForm();
						}
						else if (theTypeName == SpellbookForm.TypeName)
						{
							return new SpellbookForm();
						}
						else if (theTypeName == BuyingByCrystalForm.TypeName)
						{
							return new BuyingByCrystalForm();
						}
						else if (theTypeName == BuyingClanPoints.TypeName)
						{
							return new BuyingClanPoints();
						}
						else if (theTypeName == FBActivateForm.TypeName)
						{
							return new FBActivateForm();
						}
						else if(theTypeName == FBSelectAccountForm.TypeName)
						{
							return new FBSelectAccountForm();
						}
						else if(theTypeName == FBSureAccountForm.TypeName)
						{
							return new FBSureAccountForm();
						}
						else if (theTypeName == MovingRunesForm.TypeName)
						{
							return new MovingRunesForm();
						}
						else if (theTypeName == ArmySelectorForm.TypeName)
						{
							return new ArmySelectorForm();
						}
	            		else if (theTypeName == ArmyManagerForm.TypeName)
	            		{
	                		return new ArmyManagerForm();
	            		}
						else if (theTypeName == GarrisonArmyInfoForm.TypeName)
	            		{
	                		return new GarrisonArmyInfoForm();
	            		}
						else if (theTypeName == UnitCountForm.TypeName)
	            		{
	                		return new UnitCountForm();
	            		}
						else if (theTypeName == StartingBattleForm.TypeName)
	            		{
	                		return new StartingBattleForm();
	            		}
						else if (theTypeName == WaitingPvPBattleForm.TypeName)
	            		{
	                		return new WaitingPvPBattleForm();
	            		}
						else if (theTypeName == PremiumShopForm.TypeName)
	            		{
	                		return new PremiumShopForm();
	            		}
						else if (theTypeName == WaitingLoadBattleForm.TypeName)
	            		{
	                		return new WaitingLoadBattleForm();
	            		}
						else if (theTypeName == PatrolModeStartForm.TypeName)
						{
							return new PatrolModeStartForm();
						}
						else if (theTypeName == PatrolModeProcessForm.TypeName)
						{
							return new PatrolModeProcessForm();
						}
						else if (theTypeName == TestFullScreenForm.TypeName)
						{
							return new TestFullScreenForm();
						}
						else if (theTypeName == TutorialToolTipForm.TypeName)
						{
							return new TutorialToolTipForm();
						}
						else if (theTypeName == TutorialBlockerForm.TypeName)
						{
							return new TutorialBlockerForm();
						}
						else if (theTypeName == TutorialArrowForm.TypeName)
						{
							return new TutorialArrowForm();
						}
						else if (theTypeName == TutorialBigForm.TypeName)
						{
							return new TutorialBigForm();
						}
						else if (theTypeName == TutorialDescriptionForm.TypeName)
						{
							return new TutorialDescriptionForm();
						}
						else if (theTypeName == BlockerForm.TypeName)
						{
							return new BlockerForm();
						}
						else if (theTypeName == UpgradeSpellForm.TypeName)
						{
							return new UpgradeSpellForm();
						}
						else if (theTypeName == AwardDialog.TypeName)
						{
							return new AwardDialog();
						}
						else if (ValorMedalForm.isSupportedForm(theTypeName))
						{
							return new ValorMedalForm(theTypeName);
						}
						else if (Invite50FriendsForm.isSupportedForm(theTypeName))
						{
						    return new Invite50FriendsForm(theTypeName);
						}
						else if (theTypeName == UpgradeCreatureForm.TypeName)
						{
							return new UpgradeCreatureForm();
						}
						else if (theTypeName == RollCrownForm_test.TypeName)
						{
							return new RollCrownForm_test();
						}
						else if (theTypeName.StartsWith( MigrationForm.TypeName))
						{
							return new MigrationForm();
						}
						// No test matched, so control leaves the switch and reaches the null
						// result.
						break;
			}
	            
			// Reached only from the default branch when nothing matched; every other path returns
			// a new form.
			return null;
		}
	} // class UserFormFactory
} // namespace Gui
