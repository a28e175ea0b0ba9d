/*
 * Provides the widgets of a node shop: content panels that show an icon with a centred price, item
 * and unit buy buttons, a valor medal progress panel and a prev/next scroll bar. The item and unit
 * widgets wrap a ButtonComplexWidget whose internal widget is the matching content panel. init
 * stores the buy callback and disables the button, and change fills the content and sets the
 * enabled state. OnChildRemoved drops the stored callbacks and unsubscribes from the buttons. The
 * unit content panel reads the session's player data to show how many creatures of a kind are held
 * against the capacity of one stack.
 */
using Common;
using System;
using Geom2d;

namespace Gui
{
	public class NodeShopContentWidget : CustomWidget
	{
		public const string TypeName = "nodeshop_content_widget";
		
		[BindWidget("icon")]protected ImageWidget _iconWidget;
		/// <summary>
		/// The icon the bound image had when the widget was added to its parent; update restores it
		/// when it gets neither an icon nor a price.
		/// </summary>
		string _itemIconBack = string.Empty;
		[BindWidget("internal")]protected Widget _internalWidget;
		[BindWidget("money_icon")]protected ImageWidget _moneyIconWidget;
		[BindWidget("price_txt")]protected RichTextWidget _priceTxtWidget;
		
		//-------------------
		public NodeShopContentWidget()
		:	base()
		{
			if(GetType() == typeof(NodeShopContentWidget))
				Reset();
		}

		//-------------------
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		//-------------------
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			
			// Must run before update, because the empty case restores the icon captured here.
			_itemIconBack = _iconWidget.ImageId;
		}
		
		/// <summary>
		/// An empty icon together with an empty price hides the internal panel and restores the
		/// default icon. Any other input shows the panel with the given icon and formatted price.
		/// The layout is recomputed in both cases; armyUnit is passed on for subclasses.
		/// </summary>
		public virtual void update(string itemIcon, string price, DataStructs.ArmyUnit armyUnit)
		{
			if(string.IsNullOrEmpty(itemIcon)
				&& string.IsNullOrEmpty(price))
			{
				_internalWidget.Visible = false;
				_iconWidget.ImageId = _itemIconBack;
			}
			else
			{
				_internalWidget.Visible = true;
				_iconWidget.ImageId = itemIcon;
				_priceTxtWidget.Format(price);
			}

			_updateRect();
		}
		
		/// <summary>
		/// Centres the money icon and price text as one block in the internal panel, keeping the
		/// gap they had in the layout, and centres the text vertically on the icon. Example: an
		/// icon at X 10 with width 20 and text at X 34 give a gap of 4. A 40-wide text then makes a
		/// 64-wide block, so in a 100-wide panel the icon moves to 18 and the text to 42.
		/// </summary>
		void _updateRect()
		{
			Vector moneyIconPosition = _moneyIconWidget.Position;
			Size moneyIconSize = _moneyIconWidget.Size;
			Vector priceTxtPosition = _priceTxtWidget.Position;
			Size priceTxtSize = _priceTxtWidget.GetActualSize(999);
			
			int gap = priceTxtPosition.X - (moneyIconPosition.X + moneyIconSize.Width);
			int fullWidth = moneyIconSize.Width + gap + priceTxtSize.Width;
			int shiftX = (_internalWidget.Width - fullWidth)/2;
			moneyIconPosition = new Vector(shiftX, moneyIconPosition.Y);
			priceTxtPosition = new Vector(shiftX + moneyIconSize.Width + gap, moneyIconPosition.Y + (moneyIconSize.Height - priceTxtSize.Height)/2);

			_moneyIconWidget.Position = moneyIconPosition;
			_priceTxtWidget.Position = priceTxtPosition;
			_priceTxtWidget.Size = priceTxtSize;
		}
	}
	
	public class NodeShopUnitContentWidget : NodeShopContentWidget
	{
		public new const string TypeName = "nodeshop_unit_content_widget";
		[BindWidget("count")]protected RichTextWidget _countWidget;
		[BindWidget("countFill")]protected Widget _countFillWidget;
		
		//-------------------
		public NodeShopUnitContentWidget()
		:	base()
		{
			if(GetType() == typeof(NodeShopUnitContentWidget))
				Reset();
		}
		
		//-------------------
		public override string GetTypeName()
		{
			return TypeName;
		}



		/// <summary>
		/// After the base layout, shows for a creature the total held in the army, the store
		/// reserve and the sklep reserve, against the size of one stack. With no creature the count
		/// text is cleared and its fill hidden.
		/// </summary>
		public override void update(string itemIcon, string price, DataStructs.ArmyUnit armyUnit)
		{
			base.update(itemIcon, price, armyUnit);

			if (armyUnit != null)
			{
				Logic.LogicSession _session = GameCore.getSession();
				// A positive creature morale uses the tier's leadership bonus as the coefficient.
				// Minimum morale sets the coefficient to -1, which makes the leadership sum, and
				// so the stack capacity, zero.
				float moraleCoeff = _session.playerData.description.listMoralCreatures.getCreatureMoral(armyUnit.uid, _session.playerData.description.impacts.maxMoralAbsModifier) > 0 ? Logic.BaseCoefficients.getIncreaseCreatureStackLeadershipMoralByTier(armyUnit.tier) : 0f;
				if (_session.playerData.description.listMoralCreatures.isCreatureMoralMin(armyUnit.uid))
				{
					moraleCoeff = -1f;
				}
				uint leadershipSum = (uint)(_session.playerData.description.buffedLeadership(true) * (1 + moraleCoeff));
				// Integer division: a buffed leadership of 1000 with a coefficient of 0.1 gives
				// 1100, and a cost of 30 per creature gives a capacity of 36.
				uint stackLeadership = leadershipSum / armyUnit.leaderShipCost;	// лидерство одного стака

				uint stackCount = 0;
				uint storeCount = 0;
				uint sklepCount = 0;

				// The active army is searched first; the garrison is searched only when no active
				// stack holds this creature.
				SharedTypes.StackDescription stack = _session.playerData.description.activeArmyDescription.stacks.Find(
						delegate(SharedTypes.StackDescription sd)
						{
							return sd.creature_id == armyUnit.uid;
						}) ??
						_session.playerData.description.garrisonArmyDescription.stacks.Find(
						delegate(SharedTypes.StackDescription sd)
						{
							return sd.creature_id == armyUnit.uid;
						}
						);

				SharedTypes.ArmyStoreDescription store = _session.playerData.description.unitsStore.reserve.Find(
					delegate(SharedTypes.ArmyStoreDescription sd)
					{
						return sd.creature_id == armyUnit.uid;
					}
				);

				SharedTypes.ArmyStoreDescription sklep = _session.playerData.description.unitsSklep.reserve.Find(
					delegate(SharedTypes.ArmyStoreDescription sd)
					{
						return sd.creature_id == armyUnit.uid;
					}
				);

				if (stack != null) 
					stackCount = stack.count;
				if (store != null) 
					storeCount = store.count;
				if (sklep != null) 
					sklepCount = sklep.count;

				// Picks the text for the main holding: a stack if there is one, otherwise the
				// store reserve, otherwise the empty text. Partial versus full compares that
				// holding's own count with the capacity, and a full stack then checks whether the
				// store holds any. The sklep variants depend only on a sklep entry being found,
				// not on its count.
				if (stack != null)
				{
					if (stackCount < stackLeadership)
					{
						if (sklep != null)
						{
							_countWidget.TextId = "NSH_CountStackPartSklep";
						}
						else
						{
							_countWidget.TextId = "NSH_CountStackPartNoSklep";
						}
					}
					else
					{
						if (storeCount > 0)
						{
							_countWidget.TextId = "NSH_CountStackFullStore";
						}
						else
						{
							_countWidget.TextId = "NSH_CountStackFullNoStore";
						}
					}

				}
				else if (store != null)
				{
					if (storeCount < stackLeadership)
					{
						if (sklep != null)
						{
							_countWidget.TextId = "NSH_CountStorePartSklep";
						}
						else
						{
							_countWidget.TextId = "NSH_CountStorePartNoSklep";
						}
					}
					else
					{
						_countWidget.TextId = "NSH_CountStoreFull";
					}
				}
				else
				{
					_countWidget.TextId = "NSH_CountEmpty";
				}

				// Both numbers go into the chosen text: a stack of 20, a store of 5 and no sklep
				// with capacity 36 select NSH_CountStackPartNoSklep and are formatted as 25 and
				// 36.
				_countWidget.Format(stackCount + storeCount + sklepCount, stackLeadership);
				_countFillWidget.Visible = true;
			}
			else
			{
				_countWidget.Text = string.Empty;
				_countFillWidget.Visible = false;
			}
		}
	}

	public class NodeShopItemContentWidget : NodeShopContentWidget
	{
		public new const string TypeName = "nodeshop_item_content_widget";

		//-------------------
		public NodeShopItemContentWidget()
		:	base()
		{
			if(GetType() == typeof(NodeShopItemContentWidget))
				Reset();
		}
		
		//-------------------
		public override string GetTypeName()
		{
			return TypeName;
		}
	}
	
	public class NodeShopItemWidget : CustomWidget
	{
		public const string TypeName = "nodeshop_item_widget";

		static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(NodeShopItemWidget));

		[BindWidget("button")]protected ButtonComplexWidget _buyButtonWidget;

		/// <summary>
		/// Set by init and called directly on click, so init must run before the button can be
		/// clicked.
		/// </summary>
		Action _buyEventHandler;
		private Loot.ItemDesc _itemDesc;
		RPG.AbilityBase _scrollAbility;

		//-------------------
		public NodeShopItemWidget()
		:	base()
		{
			if(GetType() == typeof(NodeShopItemWidget))
				Reset();
		}

		//-------------------
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		//-------------------
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			
			_buyButtonWidget.Listener += onButtonEvent;

			_buyButtonWidget.ToolTip.TextId = "SH_ItemTooltip";
			// Tooltip parameters are resolved when needed from the item and scroll ability stored
			// by change.
			_buyButtonWidget.ToolTip.Context = _onContextParam;
		}
		private void _onContextParam(string theName, ref string theValue, ref bool theResult)
		{
			ItemTooltipHelper.OnContextParam(_itemDesc, _scrollAbility, null, null, theName, ref theValue, ref theResult);
		}

		//-------------------
		public void onButtonEvent(
			ButtonWidget theButton,
			ButtonEvent theEvent,
			object theParam)
		{
			switch(theEvent)
			{
				case ButtonEvent.Click:
				{
					if(theButton == _buyButtonWidget)
					{
						_buyEventHandler();
					}
					
					break;
				}
			}
		}
		//-------------------
		public override void OnChildRemoved(Widget theWidget)
		{
			// Removing any child clears the buy callback and detaches the listener.
			_buyEventHandler = null;
			
			if(_buyButtonWidget != null)
			{
				_buyButtonWidget.Listener -= onButtonEvent;
			}
			
			base.OnChildRemoved(theWidget);
		}
		
		/// <summary>
		/// The button stays disabled until change supplies the enabled state.
		/// </summary>
		public void init(Action buyEventHandler)
		{
			_buyEventHandler = buyEventHandler;
			
			_buyButtonWidget.Enabled = false;
		}

		/// <summary>
		/// Scroll items get the scroll tooltip, with their ability resolved from the current player
		/// data. If the ability can't be resolved, the plain item tooltip is used and an error is
		/// logged. A null item clears the tooltip text. image and description become the content's
		/// icon and price text.
		/// </summary>
		public void change(string image, string description, bool enableFlag, Loot.ItemDesc itemDesc)
		{
			_itemDesc = itemDesc;

			if(_itemDesc == null)
			{
				_buyButtonWidget.ToolTip.TextId = string.Empty;
				_scrollAbility = null;
			}
			else if(_itemDesc.type == Loot.ItemDecl.ItemTypes.Scroll)
			{
				_buyButtonWidget.ToolTip.TextId = "SH_ScrollTooltip";
				_scrollAbility = RPG.UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(itemDesc.abilityToCast);
				if(_scrollAbility == null)
				{
					_buyButtonWidget.ToolTip.TextId = "SH_ItemTooltip";
					_log.Error("NodeShopItemWidget.change(): can't get instance ability from scroll, itemId={0}, abilityId={1}", _itemDesc.uid, itemDesc.abilityToCast);
				}
			}
			else
			{
				_buyButtonWidget.ToolTip.TextId = "SH_ItemTooltip";
				_scrollAbility = null;
			}

			NodeShopItemContentWidget content = _buyButtonWidget.internalWidget as NodeShopItemContentWidget;
			if(content != null)
				content.update(image, description, null);

			_buyButtonWidget.Enabled = enableFlag;
		}

		/// <summary>
		/// Returns the buy button only when this widget currently shows the item with the given
		/// uid.
		/// </summary>
		public bool getButtonByItemId(uint itemId, out ButtonWidget button)
		{
			button = null;
			if(_buyButtonWidget != null && _itemDesc != null && itemId == _itemDesc.uid)
				button = _buyButtonWidget;

			return null != button;
		}
	}
	
	public class NodeShopMedalOfValorWidget : CustomWidget
	{
		public const string TypeName = "medal_of_valor_widget";

		[BindWidget("button")]protected ButtonWidget _buttonWidget;
		[BindWidget("progress")]protected ProgressWidget _progressWidget;
		[BindWidget("description")]protected RichTextWidget _textWidget;

		private SharedTypes.CountLimitPair _valorInfo;
		private SharedTypes.ValorMedalReward _rewardValorMedal;

		//-------------------
		public NodeShopMedalOfValorWidget()
		:	base()
		{
			if(GetType() == typeof(NodeShopMedalOfValorWidget))
				Reset();
		}
		
		//-------------------
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		//-------------------
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			
			_buttonWidget.Listener += onButtonEvent;
		}
		
		//-------------------
		public override void OnChildRemoved(Widget theWidget)
		{
			if(_buttonWidget != null)
			{
				_buttonWidget.Listener -= onButtonEvent;
			}
			
			base.OnChildRemoved(theWidget);
		}

		//-------------------
		public void onButtonEvent(
			ButtonWidget theButton,
			ButtonEvent theEvent,
			object theParam)
		{
			switch(theEvent)
			{
				case ButtonEvent.Click:
					{
						if (theButton == _buttonWidget)
						{
							_onShowValorMedalInfo();
						}

						break;
					}
			}
		}



		/// <summary>
		/// Hides the panel when there is no current location, node, node medal info or victory
		/// record for the node. An earned medal shows full progress and the received text, and
		/// hides the button. Otherwise progress is count / limit (3 of 5 gives 0.6), and a click
		/// queues a task that shows the medal info.
		/// </summary>
		public void setInfo(Logic.NodeDescription node)
		{
			if (Location.instance == null || node == null || node.valorMedalInfo == null)
			{
				_hide();
				return;
			}

			_valorInfo = GameCore.getSession().playerData.getValorNodeVictoriesInfo(Location.instance.uid, node.uid);
			if (_valorInfo == null)
			{
				_hide();
				return;
			}

			// Reward built from the node's medal info and handed to the task when the button is
			// clicked.
			_rewardValorMedal = new SharedTypes.ValorMedalReward();
			_rewardValorMedal.nodId = node.getUid();
			_rewardValorMedal.money = node.valorMedalInfo.moneyRewardForValorMedal;
            _rewardValorMedal.units = node.valorMedalInfo.getRemoteUnitsReward();

			Visible = true;

			float progressValue = 1f;
			var currentTootip = "NSH_InfoMedalOfValorTooltip_lock";

			_buttonWidget.Enabled = false;
			// если медаль уже получена - показываем, что получена
			if (GameCore.getSession().playerData.isValorNode(Location.instance.uid, node.uid))
			{
				progressValue = 1f;
				_textWidget.TextId = "NSH_MedalOfValorReceivedText";
				_buttonWidget.Visible = false;
			}
			else 
			{
				progressValue = (float) _valorInfo.count/_valorInfo.limit;
				currentTootip = "NSH_InfoMedalOfValorTooltip";
				_buttonWidget.Enabled = true;

				_textWidget.TextId = "NSH_MedalOfValorText";
				_textWidget.Format(_valorInfo.count, _valorInfo.limit);
			}

			_progressWidget.Value = progressValue;
			_buttonWidget.ToolTip.TextId = currentTootip;
		}

		void _hide()
		{
			Visible = false;
		}

		void _onShowValorMedalInfo()
		{
			// Without the data from a successful setInfo, the panel hides instead of queuing the
			// task.
			if (_valorInfo == null || _rewardValorMedal == null)
			{
				_hide();
				return;
			}
			Logic.ShowValorMedalTask task = new Logic.ShowValorMedalTask(_rewardValorMedal, _valorInfo, -1);
			GameCore.getSession().addTask(task);
		}
	}
	
	public class NodeShopScrollWidget : CustomWidget
	{
		public const string TypeName = "nodeshop_scroll_widget";
		
		Logic.NodeShopManager.ScrollDelegate _scrollEventHandler;
		[BindWidget("text")]protected RichTextWidget _textWidget;
		[BindWidget("left_button")]protected ButtonWidget _leftButtonWidget;
		[BindWidget("right_button")]protected ButtonWidget _rigthButtonWidget;
		public const string customTextAttribute = "scrolltext";
		
		/// <summary>
		/// Starts at Middle, so the first assignment of any other state runs _updateScrollState;
		/// assigning Middle first leaves the buttons as they were bound.
		/// </summary>
		Logic.NodeShopManager.ScrollState _scrollState = Logic.NodeShopManager.ScrollState.Middle;
		
		//-------------------
		public NodeShopScrollWidget()
		:	base()
		{
			ScrollText = string.Empty;
			
			if(GetType() == typeof(NodeShopScrollWidget))
				Reset();
		}

		//-------------------
		public override string GetTypeName()
		{
			return TypeName;
		}

		public string ScrollText
		{
			get;set;
		}

		public Logic.NodeShopManager.ScrollState ScrollState
		{
			get
			{
				return _scrollState;
			}
			set
			{
				if(_scrollState != value)
				{
					_scrollState = value;
					_updateScrollState();
				}
			}
		}
		
		//-------------------
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			
			_leftButtonWidget.Listener += onButtonEvent;
			_rigthButtonWidget.Listener += onButtonEvent;
		}

		//-------------------
		public void onButtonEvent(
			ButtonWidget theButton,
			ButtonEvent theEvent,
			object theParam)
		{
			switch(theEvent)
			{
				case ButtonEvent.Click:
				{
					if(theButton == _rigthButtonWidget)
					{
						// The right button means Next and the left means Prev; the handler from
						// init is called directly.
						_scrollEventHandler(Logic.NodeShopManager.ScrollDirection.Next);
					}
					else if(theButton == _leftButtonWidget)
					{
						_scrollEventHandler(Logic.NodeShopManager.ScrollDirection.Prev);
					}

					break;
				}
			}
		}
		//-------------------
		public override void OnChildRemoved(Widget theWidget)
		{
			// Removing any child clears the scroll callback and detaches both button listeners.
			_scrollEventHandler = null;
			
			if(_rigthButtonWidget != null)
			{
				_rigthButtonWidget.Listener -= onButtonEvent;
			}
			if(_leftButtonWidget != null)
			{
				_leftButtonWidget.Listener -= onButtonEvent;
			}
			
			base.OnChildRemoved(theWidget);
		}
		
		//-------------------
		public void init(Logic.NodeShopManager.ScrollDelegate scrollEventHandler, string leftTooltip, string rigthTooltip)
		{
			_scrollEventHandler = scrollEventHandler;
			ScrollState = Logic.NodeShopManager.ScrollState.Hide;
			_rigthButtonWidget.Position = new Geom2d.Vector(Width-_rigthButtonWidget.Width, _rigthButtonWidget.Y);
			
			_textWidget.Width = _rigthButtonWidget.Position.X - _leftButtonWidget.Width;
			_textWidget.TextId = ScrollText;
			
			_leftButtonWidget.ToolTip.TextId = leftTooltip;
			_rigthButtonWidget.ToolTip.TextId = rigthTooltip;
		}

		void _updateScrollState()
		{
			// Begin disables only the left button and End only the right one; Middle enables both.
			// Any other state, such as Hide, hides and disables both.
			switch(_scrollState)
			{
				case Logic.NodeShopManager.ScrollState.Begin:
				{
					_leftButtonWidget.Visible = true;
					_leftButtonWidget.Enabled = false;
					
					_rigthButtonWidget.Visible = true;
					_rigthButtonWidget.Enabled = true;
					break;
				}
				
				case Logic.NodeShopManager.ScrollState.End:
				{
					_leftButtonWidget.Visible = true;
					_leftButtonWidget.Enabled = true;
					
					_rigthButtonWidget.Visible = true;
					_rigthButtonWidget.Enabled = false;
					break;
				}
				
				case Logic.NodeShopManager.ScrollState.Middle:
				{
					_leftButtonWidget.Visible = true;
					_leftButtonWidget.Enabled = true;
					
					_rigthButtonWidget.Visible = true;
					_rigthButtonWidget.Enabled = true;
					break;
				}
				
				default:
				{
					_leftButtonWidget.Visible = false;
					_leftButtonWidget.Enabled = false;
					
					_rigthButtonWidget.Visible = false;
					_rigthButtonWidget.Enabled = false;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Serves as its own tooltip owner, resolving text parameters from the upgraded creature
	/// description. It counts as hovered only while its buy button is hovered and enabled.
	/// </summary>
	public class NodeShopUnitWidget : CustomWidget, IToolTipOwner
	{
		public const string TypeName = "nodeshop_unit_widget";

		static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(NodeShopUnitWidget));

		[BindWidget("button")]protected ButtonComplexWidget _buyButtonWidget;

		Action _buyEventHandler;
		private Loot.ItemDesc _itemDesc;
		private DataStructs.ArmyUnit _creatureDesc;
		private ToolTipData _toolTipData = new ToolTipData();

		//-------------------
		public NodeShopUnitWidget()
		:	base()
		{
			if(GetType() == typeof(NodeShopUnitWidget))
				Reset();

			_toolTipData.Context = _onContextParam;
		}


		ToolTipData IToolTipOwner.ToolTip
		{
			get
			{
				return _toolTipData;
			}
		}
		bool IToolTipOwner.IsMouseOver
		{
			get
			{
				return _buyButtonWidget.IsMouseOver && _buyButtonWidget.Enabled;
			}
		}

		//-------------------
		public override string GetTypeName()
		{
			return TypeName;
		}

		private void _onContextParam(string theName, ref string theValue, ref bool theResult)
		{
			Helper.GetUnitContextParam(_creatureDesc, theName, ref theValue, ref theResult, false, null, false);
		}

		//-------------------
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			
			_buyButtonWidget.Listener += onButtonEvent;
		}

		//-------------------
		public void onButtonEvent(
			ButtonWidget theButton,
			ButtonEvent theEvent,
			object theParam)
		{
			if(theButton == _buyButtonWidget)
			{
				switch(theEvent)
				{
					case ButtonEvent.Click:
					{
						_buyEventHandler();
						break;
					}
					// Hovering shows the unit info tooltip for the resolved creature, and leaving
					// hides it.
					case ButtonEvent.MouseOver:
					{
						if(_creatureDesc != null)
						{
							UnitInfoTooltipForm unitInfo = ToolTip.ForceShow(this, UnitInfoTooltipForm.TypeName, 0.5f) as UnitInfoTooltipForm;
							unitInfo.setUnitDescription(_creatureDesc, null, null, true, false, StoreUnitWidget.ActionType.None);
						}
						break;
					}
					case ButtonEvent.MouseLeave:
					{
						ToolTip.Hide(UnitInfoTooltipForm.TypeName);
						break;
					}
				}
			}
		}
		//-------------------
		public override void OnChildRemoved(Widget theWidget)
		{
			_buyEventHandler = null;
			
			if(_buyButtonWidget != null)
			{
				_buyButtonWidget.Listener -= onButtonEvent;
			}
			
			base.OnChildRemoved(theWidget);
		}
		
		public void init(Action buyEventHandler)
		{
			_buyEventHandler = buyEventHandler;
			
			_buyButtonWidget.Enabled = false;
		}

		/// <summary>
		/// Gets the item's creature id, then the player's upgraded instance of that creature from
		/// the upgrade list and equipment. If either step fails it logs an error and returns early,
		/// leaving the content and enabled state as they were, so after init the button stays
		/// disabled. The content panel receives the creature so it can show counts.
		/// </summary>
		public void change(string image, string description, bool enableFlag, Loot.ItemDesc itemDesc)
		{
			_itemDesc = itemDesc;

			if(itemDesc == null)
			{
				_creatureDesc = null;
			}
			else
			{
				uint creatureId = _itemDesc.tryGetCreatureUid(true);
				// uint.MaxValue means no creature id could be taken from the item.
				if(creatureId == uint.MaxValue)
				{
					_log.Error("NodeShopUnitWidget.change(): can't get creatureId from item description, itemId={0}", itemDesc.uid);
					_creatureDesc = null;
					return;
				}

				SharedTypes.UpgradeUnitDataList listUpgradeCreatures = GameCore.getSession().playerData.description.listUpgradeCreatures;
				SharedTypes.HeroEquipment equipment = GameCore.getSession().playerData.description.equipment;
				_creatureDesc = DataStructs.UpgradeUnit.UpgradeUnitManager.getInstanceDescription(creatureId, listUpgradeCreatures, equipment);
				if(_creatureDesc == null)
				{
					_log.Error("NodeShopUnitWidget.change(): can't get instance creature description, creatureId={0}, itemId={1}", creatureId, itemDesc.uid);
					_creatureDesc = null;
					return;
				}
			}

			NodeShopUnitContentWidget content = _buyButtonWidget.internalWidget as NodeShopUnitContentWidget;
			if(content != null)
				content.update(image, description, _creatureDesc);

			_buyButtonWidget.Enabled = enableFlag;
		}

		/// <summary>
		/// Matches on the item uid given to change, as the item widget does.
		/// </summary>
		public bool getButtonByItemId(uint itemId, out ButtonWidget button)
		{
			button = null;
			if(_buyButtonWidget != null && _itemDesc != null && itemId == _itemDesc.uid)
				button = _buyButtonWidget;

			return null != button;
		}
	}

}
