/*
 * Maps type names from widget layouts to new instances of the game's custom widgets. CreateWidget
 * first tries a switch of exact names, then asks StoreUnitWidget whether it takes the name, then
 * walks a chain of exact comparisons, prefix tests and further name checks, returning at the first
 * match; a name no test claims yields null. A few widgets receive theAlias or theTypeName in their
 * constructor. CreateForm returns null for every name, so this factory builds widgets only.
 */
namespace Gui
{
	public class UserWidgetFactory : IFactory
	{
		/// <summary>
		/// The factory has no fields, so this one shared object can serve every caller.
		/// </summary>
		public static readonly UserWidgetFactory Singleton = new UserWidgetFactory();
		public Form CreateForm(string theTypeName, string theAlias)
		{
			return null;
		}
		
		/// <summary>
		/// Each call builds a new widget; nothing is cached. Matching is case-sensitive, so "Tab"
		/// does not reach the "tab" case.
		/// </summary>
		public Widget CreateWidget(string theTypeName, string theAlias)
		{
			// C# case labels must be distinct constants, so the TypeName constants used below can
			// never equal any literal label here; UpgradeSpellStarWidget.TypeName, for example, is
			// "upgradeSpellStarWidget".
			switch (theTypeName)
			{
				// The key and the class differ: "SteamDlcItem" builds the item class nested in
				// SteamDlcForm.
				case "SteamDlcItem":
					return new SteamDlcForm.SteamDlcItemWidget();

				// Dotted names such as this one, "ClanInfoForm.tab" and "parallax_panel.layer"
				// build classes nested inside another form or widget class.
				case "ShopItemPremiumWidget.button":
					return new ShopItemPremiumWidget.ShopItemButton();

				// The only switch entry that passes theAlias on; the other entries in the switch
				// ignore it.
				case "simpleCustomWidget":
					return new SimpleCustomWidget(theAlias);

				// Short generic names such as "close", "wrap", "stack" and "tab" are taken by the
				// switch, so StoreUnitWidget.isSupportedForm and the later tests never see them.
				case "close":
					return new CloseWidget();

				case "ClanInfoForm.tab":
					return new ClanInfoForm.TabWidget();

				case "ClanInfoForm.tabs":
					return new ClanInfoForm.TabsWidget();

				case "TextEventActor":
					return new TextEventActorWidget();

				case "rating_table":
					return new RatingTableWidget();

				case "pve_rating_table":
					return new PVERatingTableWidget();

				case "chat_message":
					return new ChatMessageWidget();

				case "hero_info_bar":
					return new HeroInfoBarWidget();

				case "wrap":
					return new WrapWidget();

				case "stack":
					return new StackWidget();

				case "actor_accent_arrow":
					return new ActorAccentArrowWidget();

				case "moving":
					return new MovingWidget();

				case CustomTooltipAreaWidget.TypeName:
					return new CustomTooltipAreaWidget();

				case Tablets.AttackButtonWidget.TypeName:
					return new Tablets.AttackButtonWidget();

				case Tablets.JoystickAnalogWidget.TypeName:
					return new Tablets.JoystickAnalogWidget();

				case "scroll_button":
					return new ScrollButtonWidget();

				case "aura_list_item":
					return new AuraListItem();

				case "fixed_button":
					return new FixedButtonExWidget();

				case "experienceProgressBar":
					return new ExperienceProgressBar();

				// Two keys, "MinishopGoodsForRealForm" and "minishopForRealItemWidget", build the
				// same MinishopForRealItemWidget type.
				case "MinishopGoodsForRealForm":
					return new MinishopForRealItemWidget();

				case "minishopForRealItemWidget":
					return new MinishopForRealItemWidget();

				case "minishopForRealItemContent":
					return new MinishopForRealItemContentWidget();

				case "inventorySlotWidget":
					return new InventorySlotWidget();

				case "ClanChallengeAwardWidget":
					return new ClanChallengeAwardWidget();

				case "lootItemWidget":
					return new LootItemWidget();

				case "boosterCreatureSmall":
					return new BoosterCreatureSmall();

				case "boosterCreatureBig":
					return new BoosterCreatureBig();

				case "lotteryBoxItem":
					return new LotteryBoxItemWidget();

				// The key is spelled exactly as the class, "MapNodeWiget", and a layout must use
				// that spelling.
				case "MapNodeWiget":
					return new MapNodeWiget();

				// UpgradeSpellStarWidget.GetTypeName returns this same constant, so the name a
				// star reports is the name that builds it here.
				case UpgradeSpellStarWidget.TypeName:
					return new UpgradeSpellStarWidget();

				case "tab":
					return new TabWidget();

				case "active_checkbox":
					return new ActiveCheckboxWidget();

				case "message_informer":
					return new MessageInformerWidget();

				// The key and the class differ: "MailMessageWidget" yields a GiftMessageWidget.
				case "MailMessageWidget":
					return new GiftMessageWidget();

				case "FriendBuyWidget":
					return new FriendBuyWidget();

				case "FriendListItemWidget":
					return new FriendListItemWidget();

				case "inventory_tabs":
					return new InventoryTabsWidget();

				case "inventory_tab":
					return new InventoryTabWidget();

				case "workshop_tab":
					return new WorkshopTabWidget();

				case "workshop_tabs":
					return new WorkshopTabsWidget();

				case "WorkshopCollectionWidget":
					return new WorkshopCollectionWidget();

				case "WorkshopCollectionComponentWidget":
					return new WorkshopCollectionComponentWidget();

				case "WorkshopCollectionResultWidget":
					return new WorkshopCollectionResultWidget();

				case "CrystalMiniShopRow":
					return new CrystalMiniShopRowWidget();

				case "WorkshopNotifierWidget":
					return new WorkshopNotifierWidget();

				case "WorkshopNotifierItemWidget":
					return new WorkshopNotifierItemWidget();

				case "NewItemInfoWidget":
					return new NewItemInfoWidget();

				case "dragDropCatcher":
					return new DragDropCatcherWidget();

				case "ArenaFlyLootWidget":
					return new ArenaFlyLootWidget();

				case "PackItemWidget":
					return new PackItemWidget();

				case "TutorialGiftWidget":
					return new TutorialGiftWidget();

				// ValorMedalRewardWidget binds its "rewardBtn" child as this type.
				case "button_complex":
					return new ButtonComplexWidget();

				case "SpecialOfferBuyButtonContentWidget":
					return new SpecialOfferBuyButtonContentWidget();

				case "SpecialOfferShopItemButtonContentWidget":
					return new SpecialOfferShopItemButtonContentWidget();

				case "SpecialOfferAbilityWidget":
					return new SpecialOfferAbilityWidget();

				case "ArmyUnitInfoBuyButtonContentWidget":
					return new ArmyUnitInfoBuyButtonContentWidget();

				case ArmyUnitInfoWidget.TypeName:
					return new ArmyUnitInfoWidget();

				// "actors_row" yields an ActorsPanelWidget.
				case "actors_row":
					return new ActorsPanelWidget();

				case "FriendInfoWidget":
					return new FriendInfoWidget();

				case "nodeshop_item_widget":
					return new NodeShopItemWidget();

				// "medal_of_valor_widget" yields a NodeShopMedalOfValorWidget.
				case "medal_of_valor_widget":
					return new NodeShopMedalOfValorWidget();

				case "nodeshop_scroll_widget":
					return new NodeShopScrollWidget();

				case "nodeshop_unit_widget":
					return new NodeShopUnitWidget();

				case "nodeshop_unit_content_widget":
					return new NodeShopUnitContentWidget();

				case "nodeshop_item_content_widget":
					return new NodeShopItemContentWidget();

				case "nodeshop_content_widget":
					return new NodeShopContentWidget();

				case "friend_item":
					return new FriendItemWidget();

				case "friend_item_content":
					return new FriendItemContentWidget();

				case "PlayerPawnWidget":
					return new PlayerPawnWidget();

				case "PlayerPawnJointWidget":
					return new PlayerPawnJointWidget();

				// Both ValorMedalReward widgets return their TypeName constant from GetTypeName,
				// so the keys stay in step with the classes.
				case ValorMedalRewardWidget.TypeName:
					return new ValorMedalRewardWidget();

				// ValorMedalRewardWidget casts its button's internalWidget to this type with as,
				// so it fills reward content only when that inner widget is of this type.
				case ValorMedalRewardContentWidget.TypeName:
					return new ValorMedalRewardContentWidget();

				case "rotatedrichtext":
					return new RotatedRichTextWidget();

				case "UpgradeCreatureInstructorWidget":
					return new UpgradeCreatureInstructorWidget();

				case "UpgradeCreatureInstructorContentWidget":
					return new UpgradeCreatureInstructorContentWidget();

				case "UpgradeCreatureInfoWidget":
					return new UpgradeCreatureInfoWidget();

				case "UpgradeCreatureProgressWidget":
					return new UpgradeCreatureProgressWidget();

				case "UpgradeCreatureProgressItemWidget":
					return new UpgradeCreatureProgressItemWidget();

				case "UpgradeCreatureDescriptionWidget":
					return new UpgradeCreatureDescriptionWidget();

				case "premium_license_bar":
					return new PremiumLicenseBarWidget();

				case "parallax_panel":
					return new ParallaxPanelWidget();

				// The key "parallax_panel.layer" builds the Layer class nested in
				// ParallaxPanelWidget.
				case "parallax_panel.layer":
					return new ParallaxPanelWidget.Layer();

				case "bonus_info_widget":
					return new BonusInfoWidget();

				case "BonusInfoRowWidget":
					return new BonusInfoRowWidget();

				case "arena_fly_ruby":
					return new ArenaFlyRubyWidget();

				case "BuyingByCrystalFormBtn":
					return new BuyingByCrystalFormBtn();

				case "RunebookWidgetBuyBtn":
					return new RunebookWidgetBuyBtn();

				case "TextFormater":
					return new TextFormaterWidget();

				case "RedBrilliantFormBtn":
					return new RedBrilliantFormBtn();

				case "ClanInfoItemWidget":
					return new ClanInfoItemWidget();

				case "ClanInfoWidget":
					return new ClanInfoWidget();

				case "test_item":
					return new TestItemWidget();

				case "ClanTopWidget":
					return new ClanTopWidget();

				case "ClanChallengeWidget":
					return new ClanChallengeWidget();

				case "ClanSubchallengeWidget":
					return new ClanSubchallengeWidget();

				case "chameleon_progress":
					return new ChameleonProgressWidget();

				case "animatedProgress":
					return new AnimatedProgressWidget();

				case "animatedChameleonProgress":
					return new AnimatedChameleonProgressWidget();

				case "clanAnimatedProgress":
					return new ClanAnimatedProgressWidget();
			}
			
			// This is reached only when no switch label matched. StoreUnitWidget decides from the
			// name and also receives it, and because this test comes before the chain below, any
			// name it accepts takes priority over the later entries.
			if (StoreUnitWidget.isSupportedForm(theTypeName))
				return new StoreUnitWidget(theTypeName);

			// From here on, exact names are compared with ==, which for strings is ordinal and
			// case-sensitive, like the switch.
			if (theTypeName == "ability")
				return new AbilityWidget();

			if (theTypeName == "chat")
				return new ChatWidget();

			if (theTypeName == "SpellbookWidget")
				return new SpellbookWidget();
			// The rest of the chain returns at the first true test, so order matters for the
			// prefix tests: any name starting with "friends" gives a FriendsWidget, and
			// "hotScrollWidget10" would match the "hotScrollWidget1" test. Those StartsWith calls
			// use the current culture, and a null name would make them throw if the chain got that
			// far. QuickRuneItemWidget, UnitInfoWidget and SpellbookQuickScrollWidget receive
			// theAlias. UnitsInTreatmentWidget and ArmyNodeWidget, like StoreUnitWidget, check the
			// name and then receive it.
			if (theTypeName == "RunebookWidget")
				return new RunebookWidget();
			else if (theTypeName == "runeItemWidget")
				return new RuneItemWidget();
			else if (theTypeName == "quickRuneItemWidget")
				return new QuickRuneItemWidget(theAlias);
			else if (theTypeName == "chat_panel")
				return new ChatPanelWidget();
			else if (theTypeName == "inventory_panel")
				return new InventoryPanelWidget();
			else if (theTypeName == "arena_unit_bar")
				return new ArenaUnitBarWidget();
			else if (theTypeName == "arena_unit_order")
				return new ArenaUnitOrderWidget();
			else if (theTypeName == "fly_text_emitter")
				return new FlyTextEmitterWidget();
			else if (theTypeName == "fly_text")
				return new FlyTextWidget();
			else if (theTypeName == "arrow")
				return new ArrowWidget();
			else if (theTypeName == "arena_unit_info")
				return new ArenaUnitInfoWidget();
			else if (theTypeName.StartsWith("friends"))
				return new FriendsWidget();
			else if (theTypeName == "unit_info")
				return new UnitInfoWidget(theAlias);
			else if (theTypeName.StartsWith("scrollWidget"))
				return new SpellbookScrollWidget();
			else if (theTypeName.StartsWith("quickScrollWidget"))
				return new SpellbookQuickScrollWidget(theAlias);
			else if (theTypeName.StartsWith("hotScrollWidget1"))
				return new HotScrollsWidget1();
			else if (theTypeName.StartsWith("hotScrollWidget2"))
				return new HotScrollsWidget2();
			else if (theTypeName.StartsWith("hotScrollWidget3"))
				return new HotScrollsWidget3();
			else if (theTypeName.StartsWith("unitBuffInfoWidget"))
				return new UnitBuffInfoWidget();
			else if(theTypeName == "ShopItemPremiumWidget")
				return new ShopItemPremiumWidget();
			else if(theTypeName == "ShopItemPremiumContentWidget")
				return new ShopItemPremiumContentWidget();
			else if (theTypeName == "ArmyEnemyInfoWidget")
				return new ArmyEnemyInfoWidget();
			else if (theTypeName == "ArmyPlayerInfoWidget")
				return new ArmyPlayerInfoWidget();
			else if (theTypeName == "QuestListItemWidget")
				return new QuestListItemWidget();
			else if (theTypeName == "PatrolModeListVeiwItem")
				return new PatrolModeListVeiwItem();
			else if (theTypeName == "particle_emmiter")
				return new ParticleEmitterWidget();
			else if (theTypeName == CustomTooltipAreaWidget.TypeName)
				return new CustomTooltipAreaWidget();
			else if (theTypeName == "addin_unit_bar_info")
				return new AddinArenaUnitBarWidget();
			else if (theTypeName == "minishopForRealWidget")
				return new MinishopForRealWidget();
			else if (UnitsInTreatmentWidget.isSupportedForm(theTypeName))
				return new UnitsInTreatmentWidget(theTypeName);
			else if (theTypeName == "impact_icon")
				return new ActiveImpactIconWidget();
			else if (theTypeName == "ArenaPawnBarWidget")
				return new ArenaPawnBarWidget();
			else if (ArmyNodeWidget.IsSupportedTypeName(theTypeName))
				return new ArmyNodeWidget(theTypeName);
			else if (theTypeName == "roll_crowns_progress")
				return new RollCrownsProgressWidget();
			else if (theTypeName == "roll_crown_item")
				return new RollCrownItemWidget();
			else if (theTypeName == "LoadingForm.sizer")
				return new LoadingForm.Sizer();
			else if (theTypeName == "patrol_select_button")
				return new PatrolSelectButtonWidget();
			else
				return null;
		}
	}
}
