/*
 * Shows a dialog for feeding food to one creature: it looks up the creature's unit description,
 * shows the food cost for the unit's tier next to the player's food stock, and enables OK only
 * when there is enough food. show activates the form, stores the creature id, runs _init and then
 * stores the callback. _init subscribes _updateWidgetState to inventory updates so the dialog
 * refreshes while open, and close removes that subscription before deactivating. When food is
 * short, a buy button queues a premium shop trade guarded by the shared WorkshopForm.IsLocked
 * flag. OK and Cancel set Result and invoke the callback before closing.
 */
using System;
using Common;
using DataStructs;
using Logic;
using SharedTypes;
using UnityEngine;

namespace Gui
{
	public class FoodsStackForm : Form
	{
		/// <summary>
		/// Value the callback reads from Result: Ok from the OK button, Cancel from the close or
		/// cancel buttons.
		/// </summary>
		public enum Results
		{
			Ok, 
			Cancel
		};

		public const string TypeName = "BuyingByFoodForm";
		
		public const string resUnitsFolder = "textures/units/";

		[BindWidget("titleText")]
		protected RichTextWidget _titleText;
		
		[BindWidget("priceText")]
		protected RichTextWidget _priveText;
		
		[BindWidget("globalCloseBtn")]
		protected ButtonWidget _closeBtn;
		
		[BindWidget("yes_button")]
		protected ButtonWidget _okBtn;
		
		[BindWidget("no_button")]
		protected ButtonWidget _cancelBtn;
		
		[BindWidget("buyingCount")]
		protected RichTextWidget _buyingCount;
		
		[BindWidget("unit_avatar")]
		protected ImageWidget _unitAvatar;
		
		[BindWidget("buy_button")]
		protected ButtonExWidget _buyButton;
		
		[BindWidget("getters_area")]
		protected AnchorWidget _gettersArea;
		
		[BindWidget("getters_back")]
		protected ImageWidget _gettersBack;

		#region Param Declarations

		/// <summary>
		/// Called once with this form when the dialog is answered; when null, the buttons just
		/// close the form and Result is left unchanged.
		/// </summary>
		protected System.Action<FoodsStackForm> _actionResult;
		private uint _creatureId;
		private float _morality;
		private LogicSession _session;

		#endregion

		static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(FoodsStackForm));
		
		/// <summary>
		/// Returned by GetTypeName, so close deactivates the form under this name.
		/// </summary>
		private string			_currentTypeName = TypeName;
		public ArmyUnit			unitDesc		{get; private set;}
		public Results			Result {get; private set;} 

		public FoodsStackForm()
		{
			// Reset runs here only for an exact FoodsStackForm, not when a derived type is
			// constructed.
			if (GetType() == typeof(FoodsStackForm))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return _currentTypeName;
		}

		public static FoodsStackForm show(uint creatureId, System.Action<FoodsStackForm> action)
		{
			// If the activated form is not a FoodsStackForm, the cast yields null and null is
			// returned with nothing set.
			FoodsStackForm form = Manager.Singleton.ActivateForm(TypeName) as FoodsStackForm;
			if (form != null)
			{
				form._currentTypeName = TypeName;
				form._creatureId = creatureId;
				// _init runs before the callback is stored, so the first widget update happens
				// without it.
				form._init();
				form._actionResult = action;
			}

			return form;
		}

		private void _updateWidgetState()
		{
			var session = GameCore.getSession();
			
			string unitAvatar = string.Empty;
			
			_morality = session.playerData.description.listMoralCreatures.getCreatureMoral(_creatureId,
			                                                                                     session.playerData.description.impacts.
			                                                                                     		maxMoralAbsModifier);
			
			unitDesc = ArmyUnit.getDescByCreatureId(_creatureId);
			// The avatar path is the folder plus the unit icon, e.g. icon "archer" gives
			// "textures/units/archer"; with no unit it stays empty.
			if (unitDesc != null)
			{
				unitAvatar = resUnitsFolder + unitDesc.icon;
			}
			
			_priveText.TextId = "AM_FSF_Price";
			_titleText.TextId = "AM_FSF_TitleText";
			_unitAvatar.ImageId = unitAvatar;
			
			// Without a unit description only OK is disabled; the cost, buy button and getters
			// area are not updated.
			if (unitDesc == null)
			{
				_okBtn.Enabled = false;
				return;
			}
			
			float foodCost = BaseCoefficients.getFeedCreatureMoralCostByTier(unitDesc.tier);
			_buyingCount.Text = foodCost.ToString();
			
			ulong foodCount = session.playerData.inventoryHelper.countItems(1000115);// food item index

			// update button		
			_buyButton.Visible = foodCost > foodCount && !WorkshopForm.IsLocked;
			_okBtn.Enabled = foodCost <= foodCount;
			
			// setup button		
			_buyButton.Listener += (widget, buttonEvent, param) => {
				if ( buttonEvent == ButtonEvent.Click )
				{
					_tryBuyItem();
				}
			};
			
			// Both widgets are detached from their current parents so they can be placed again
			// after the getters area is emptied below.
			_buyButton.DetachSelf();
			_gettersBack.DetachSelf();
			
			var anchor = false;
			
			_gettersArea.RemoveChilds(widget => true, false);	
			
			// anchor is false, so the sizer is vertical and centered horizontally.
			var shopAnchor = new SizerWidget(anchor ? SizerWidget.Type.Horizontal : SizerWidget.Type.Vertical);
			shopAnchor.HorzAnchor = anchor ? WidgetHorzAnchor.Right : WidgetHorzAnchor.Center;
			shopAnchor.VertAnchor = WidgetVertAnchor.Center;

			shopAnchor.AddChild(_buyButton);
			_buyButton.Format("AM_FSF_BuyForGold");

			// Default icon and tooltip are filled only when empty, keeping values already set.
			if (string.IsNullOrEmpty(_buyButton.IconId))	_buyButton.IconId	= ShopHelper.getPriceIconId(true);
			if (string.IsNullOrEmpty(_buyButton.ToolTip.Text)) 	_buyButton.ToolTip.Text	= TextManager.Singleton.GetText("WS_BuyButtonEnabledTooltip");
			
			var foodItem = session.itemsCollection.dictItemDefaults[1000115];// food item index

			// Tooltip parameters are resolved against the food item's default description.
			_buyButton.ToolTip.Context = (string name, ref string value, ref bool res) => ItemTooltipHelper.OnContextParam(foodItem, null, null, null, name, ref value, ref res);
			
			_gettersArea.AddChild(_gettersBack);
			_gettersArea.AddChild(shopAnchor);

			_gettersArea.ForEachChild(true, widget => widget.Clip = false);
		}

		protected void _init()
		{
			_session = GameCore.getSession();
			_updateWidgetState();

			// _updateWidgetState has already run with its own session lookup; only the
			// subscription needs the stored session.
			if (_session == null) return;
			
			_session.playerData.inventoryHelper.subscribeOnInventoryUpdated(_updateWidgetState);
		}

		void _tryBuyItem()
		{
			// IsLocked is a shared flag that blocks a second trade until the queued task reaches
			// Completed, Failed or Canceled.
			if (WorkshopForm.IsLocked) return;
			
			if (_session == null) return;
			
			var item = _session.itemsCollection.getItemDefaults(1000115); // food item index
			var shopItem = ShopHelper.getPremiumShopItem(1000115); // food item index
			// The lock is taken only after both lookups succeed, so an early return leaves it
			// free.
			if (item == null || shopItem == null) return;
			
			WorkshopForm.IsLocked = true;
			
			var task = new SimpleItemMallTradeTask();
			task.itemDesc = item;
			task.shopItem = shopItem;
			task.stateChanged += newState => {
				switch (newState)
				{
					case TradeTask.State.Completed:
					case TradeTask.State.Failed:
					case TradeTask.State.Canceled:
						WorkshopForm.IsLocked = false;
						break;
				}
			};
			
			// The task is queued on the session; any inventory update it causes re-runs
			// _updateWidgetState through the subscription from _init.
			_session.addTask(task);
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			
			if ( theEvent == ButtonEvent.Click )
			{
				// Result is set only when a callback exists; the form closes either way.
				if ( theButton == _closeBtn || theButton == _cancelBtn )
				{
					if ( _actionResult != null )
					{
						Result = FoodsStackForm.Results.Cancel;
						_actionResult.Invoke(this);
					}
					close();
				}
				else if( theButton == _okBtn)
				{
					_onBuy();
				}
			}
		}
		
		/// <summary>
		/// Unsubscribes before deactivating so a hidden form is not refreshed by later inventory
		/// changes; relies on _session set by _init.
		/// </summary>
		public void close()
		{
			_session.playerData.inventoryHelper.usubscribeFromInventoryUpdated(_updateWidgetState);
			Manager.Singleton.DeactivateForm(GetTypeName());
		}

		/// <summary>
		/// OK path: reports Ok to the callback, then closes through the same path as cancel.
		/// </summary>
		protected void _onBuy()
		{
			if ( _actionResult != null )
			{
				Result = FoodsStackForm.Results.Ok;
				_actionResult.Invoke(this);
			}
			close();
		}
	}
}
