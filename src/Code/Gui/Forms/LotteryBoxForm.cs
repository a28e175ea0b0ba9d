/*
 * Shows the contents of an opened lottery box one slot at a time, then offers close, buy-again or
 * share buttons. run takes the item list from a task and queues timed states: 0.6 s sleeps and
 * slot-opening states. updateForm, called every frame from OnUpdate, feeds these states one by one
 * into a finite state automaton. Opening a slot fills its slot widget and posts a chat line.
 * Opening slot 2 also checks for a unique item, publishes an implicit share, and lays out the
 * buttons. Close and buy clicks are ignored until the state queue is empty.
 */
using System;
using System.Collections.Generic;
using Shared.FSA;
using UnityEngine;
using Loot;
using SharedTypes;
using StateSleep = Shared.FSA.StateSleep;

namespace Gui
{
	public sealed class LotteryBoxForm : Form
	{
		private const string ITEM_SLOT_WIDGET_PREFIX = "itemSlot";
		/// <summary>
		/// States still waiting for the automaton; isCanClose depends on this being empty.
		/// </summary>
		private readonly Queue<StateBase> _queueOfStates = new Queue<StateBase>(16);
		private const string UNIQUE_SUFFIX = "SKILLFUL";

		public const string TypeName = "LotteryBoxForm";

		[BindWidget("lotteryBoxCaptionText")]
		private RichTextWidget _captionText;
		[BindWidget("globalCloseBtn")]
		private ButtonWidget _formCloseBtn;
		[BindWidget("lotteryBoxFormCloseBtn2")]
		private ButtonExWidget _formCloseBtn2;
		[BindWidget("buyBtn")]
		private ButtonExWidget _buyBtn;
		[BindWidget("BR_share")]
		private ButtonWidget _shareButton;

		private bool _isGift;
		private List<LotteryBoxItem> _items;
		private ItemDesc _uniqItemDesc;
		private FiniteStateAutomaton _fsa;
		private ItemDesc _itemDesc;
		private ItemForCredits2 _shopItem;
		/// <summary>
		/// Three slots, indexes 0 to 2, filled by OnBindWidget from widget names such as
		/// "itemSlot1".
		/// </summary>
		private LotteryBoxItemWidget[] _lotteryBoxWidgets = new LotteryBoxItemWidget[3] ;

		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get( typeof(LotteryBoxForm) );

		public LotteryBoxForm()
		{
			Reset();
		}
		
		public bool isCanClose
		{
			get { return ( 0 == _queueOfStates.Count ); }
		}

		public static LotteryBoxForm show(bool isGift)
		{
			LotteryBoxForm form = Manager.Singleton.ActivateForm(TypeName, true) as LotteryBoxForm;
			form._isGift = isGift;

			return form;
		}

		public override void OnActivate()
		{
			base.OnActivate();

			SocialNetworkApi socialNetworkApi = GameCore.getSocialNetworkApi();
			if (null != socialNetworkApi)
			{
				_shareButton.Format(socialNetworkApi.GetIcon());
			}
		}

		public struct LotteryBoxItem
		{
			public readonly uint itemId;
			public readonly int count ;

			public LotteryBoxItem(uint itemId, int count)
			{
				this.itemId = itemId;
				this.count = count;
			}
		}

		/// <summary>
		/// Opens its slot on the first working step and terminates at once, so updateForm moves to
		/// the next queued state on the following frame. It does nothing if the automaton's owner
		/// is not a LotteryBoxForm.
		/// </summary>
		public class StateOpenItem : StateBase
		{
			readonly LotteryBoxItem _item ;
			readonly uint _slotNumber;

			public StateOpenItem(LotteryBoxItem item, uint slotNumber)
			{
				_item = item;
				_slotNumber = slotNumber;
			}
			public override StateResult onStateWorking(FiniteStateAutomaton fsa)
			{
				LotteryBoxForm nextScreen = fsa.owner as LotteryBoxForm;
				if (null != nextScreen)
				{
					nextScreen._openItemSlot(_item, _slotNumber);
				}

				return StateResult.Terminate;
			}

			public override string getStateName()
			{
				return "OpenItem";
			}
		}

		public void close()
		{
			Manager.Singleton.DeactivateForm(GetTypeName());
		}

		/// <summary>
		/// Slots 1 and 2 always get an opening state: the real item if present, otherwise a
		/// placeholder with itemId uint.MaxValue and count 0. Slot 2 therefore always opens and
		/// runs the button layout. For one item the queue is: sleep, open 0, open placeholder 1,
		/// open placeholder 2, with no sleeps between the placeholders.
		/// </summary>
		internal void run(Logic.ShowLotteryBoxFormTask task)
		{
			_items = task.lotteryBoxItems;
			_itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(task.itemId);
			if (null != _itemDesc) 
			{
				_shopItem = Logic.ShopHelper.getPremiumShopItem(_itemDesc.uid);
			}
			if( null != _captionText && null != _itemDesc)
			{
				_captionText.Format(_itemDesc.name);
			}
			
			_fsa = new FiniteStateAutomaton(this);

			_queueOfStates.Enqueue(new StateSleep(new StateSleep.StateParams(0.6)));

			if (0 < task.lotteryBoxItems.Count) 
			{
				_queueOfStates.Enqueue(new StateOpenItem(task.lotteryBoxItems[0],0));
			}
			if (1 < task.lotteryBoxItems.Count && task.lotteryBoxItems[1].itemId != uint.MaxValue) 
			{
				_queueOfStates.Enqueue(new StateSleep(new StateSleep.StateParams(0.6)));
				_queueOfStates.Enqueue(new StateOpenItem(task.lotteryBoxItems[1], 1));
			}
			else
			{
				_queueOfStates.Enqueue(new StateOpenItem(new LotteryBoxItem(uint.MaxValue,0), 1));
			}
			if (2 < task.lotteryBoxItems.Count && task.lotteryBoxItems[2].itemId != uint.MaxValue) 
			{
				_queueOfStates.Enqueue(new StateSleep(new StateSleep.StateParams(0.6)));
				_queueOfStates.Enqueue(new StateOpenItem(task.lotteryBoxItems[2], 2));
			}
			else
			{
				_queueOfStates.Enqueue(new StateOpenItem(new LotteryBoxItem(uint.MaxValue,0), 2));
			}

			// Starts the first sleep immediately; the rest are dequeued by updateForm.
			_fsa.setState(_queueOfStates.Dequeue());
		}

		public void updateForm()
		{
			// step runs every frame, even when nothing new was dequeued.
			if (_fsa.isFinished && 0 < _queueOfStates.Count)
			{
				_fsa.setState(_queueOfStates.Dequeue());
			}
			
			_fsa.step();
		}

		private void _openItemSlot(LotteryBoxItem item, uint slotNumber)
		{
			// Placeholder items also reach setItem. The static openItemSlot skips them because
			// their count is 0.
			if (slotNumber < _lotteryBoxWidgets.Length)
			{
				_lotteryBoxWidgets[slotNumber].setItem(item.itemId, item.count);
				openItemSlot(item.itemId, item.count);
			}

			// For gifts the sound plays once per opened slot, placeholders included.
			if( _isGift )
			{
				Audio.SoundManager.Singleton.PlaySound("gift_simple");
			}

			// Slot 2 is always the last state queued by run, so this is the end of the reveal.
			if (2 == slotNumber)
			{
				if (_hasUniqueItem())
				{
					SocialNetworkApi socialNetworkApi = GameCore.getSocialNetworkApi();
					if (null != socialNetworkApi)
					{
						SharingInfo sharingInfo = new SharingInfo();

						sharingInfo.OpenGraphType = "get?unique";
						sharingInfo.OpenGraphEventUID = _uniqItemDesc.uid.ToString();
						sharingInfo.SharingType = SharingInfo.Type.Implicit;

						socialNetworkApi.Publish(sharingInfo);
					}
				}

				_showCloseButton();
			}
		}

		/// <summary>
		/// Looks up each item's description and stops at the first whose stat name ends with
		/// UNIQUE_SUFFIX. It stores that description in _uniqItemDesc, which the share click later
		/// uses.
		/// </summary>
		bool _hasUniqueItem()
		{
			bool res = false;
			foreach(var item in _items)
			{
				ItemDesc itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(item.itemId);
				
				if(null != itemDesc && itemDesc.statName.EndsWith(UNIQUE_SUFFIX))
				{
					_uniqItemDesc = itemDesc;
					res = true;
					break;
				}
			}

			return res;
		}

		/// <summary>
		/// Does nothing without a box description. For a unique item with sharing allowed, it shows
		/// the share button and hides the buy button. Otherwise the buy button appears when a shop
		/// offer exists or another box is in the inventory. Example: no offer and inventory count 0
		/// means only _formCloseBtn2 is shown.
		/// </summary>
		private void _showCloseButton(bool showSharing = true)
		{
			if (  null == _itemDesc ) 
			{
				return;
			}
			
			if(_hasUniqueItem() && showSharing )
			{
				_formCloseBtn2.Visible = true;
				_shareButton.Visible = true;
				_buyBtn.Visible = false;
				_formCloseBtn2.Visible = false;
			} 
			else
			{
				bool haveAnotherOne = _haveAnotherOne();
				bool isNeedBuy = ( null != _shopItem ) || haveAnotherOne ;

				_shareButton.Visible = false;
				_buyBtn.Visible = isNeedBuy;
				_formCloseBtn.Visible = isNeedBuy;
				_formCloseBtn2.Visible =  !isNeedBuy;
				
				if (isNeedBuy) 
				{
					
					if ( haveAnotherOne ) 
					{
						// Having another box takes precedence over buying, even when a shop offer
						// exists.
						_buyBtn.TextId = "LotteryBoxForm_OpenItemTmpl";
					} 
					else 
					{
						_buyBtn.TextId = "LotteryBoxForm_BuyItemTmpl";
						_buyBtn.Format(Logic.ShopHelper.getPriceIconId(_shopItem.credits, true), _shopItem.actualPrice);
					}	
				}
			}
		}

		/// <summary>
		/// Static, so it can be called without a form. It skips unknown items and counts of 0 or
		/// less. Money reports the description's value instead of count. The line is only posted if
		/// the AdventurePanel form is found.
		/// </summary>
		public static void openItemSlot( uint itemId, int count)
		{
			ItemDesc itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(itemId);
			if (null != itemDesc &&
				count > 0 )
			{
				_log.Debug("open item slot: itemId - {0}; count = {1}", itemId, count);
				string message = string.Empty;
				if (itemDesc.category == ItemDecl.ItemCategories.Money) 
				{
					message = Common.TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_MONEY_CHANGED_INC", new object[] { itemDesc.value});
				} 
				else 
				{
					string itemName = Common.TextManager.Singleton.GetText("item_system_" + itemId + "_name");
					message = Common.TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_INVENTORY_CHANGED_INC", new object[] { itemName,  count.ToString()});
				}
				
				AdventurePanel form = Manager.Singleton.FindForm("AdventurePanel") as AdventurePanel;
				if (form != null)
				{
					form.chatWidget.AddItem(0, message);
				}
			}
		}

		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);

			if (theChild.Name.StartsWith(ITEM_SLOT_WIDGET_PREFIX))
			{
				// "itemSlot2" gives index 2. A non-numeric suffix makes int.Parse throw, an index
				// above 2 throws when stored, and a child of another type is stored as null.
				string numberStr = theChild.Name.Substring(ITEM_SLOT_WIDGET_PREFIX.Length);
				int number = int.Parse(numberStr);
				_lotteryBoxWidgets[number] = theChild as LotteryBoxItemWidget;
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			
			// Only clicks are handled. The share button is not gated by isCanClose.
			switch (theEvent)
			{
			case ButtonEvent.Click:
				if( theButton == _formCloseBtn || theButton == _formCloseBtn2 )
				{
					if(isCanClose) { close(); }
				}
				else if(theButton == _buyBtn && isCanClose)
				{
					if(_haveAnotherOne())
					{
						// Uses another box from the inventory by base item id and closes without
						// waiting for the server.
						GameCore.getSession().serverLocation.useInventoryItem(_itemDesc.baseItemId);
						close();
					}
					else
					{
						_tryBuyItem();
					}
				}
				else if(theButton == _shareButton)
				{
					SharingInfo si = new SharingInfo();
					
					si.Title = Common.TextManager.Singleton.ParseAndFormat("AD_LotteryBox_WallPost_title");
					si.Text = Common.TextManager.Singleton.GetText("AD_LotteryBox_WallPost_text");
					si.Image = "awards/craft_objects.png";
					si.Description = Common.TextManager.Singleton.ParseAndFormat("AD_LotteryBox_WallPost_description", Common.TextManager.Singleton.GetText(_uniqItemDesc.name) );
					si.SharingType = SharingInfo.Type.Sharing;
					var socialNetworkApi = GameCore.getSocialNetworkApi();
					if (null != socialNetworkApi)
					{
						socialNetworkApi.Publish(si);
					}

					// After sharing, relays out the buttons in buy/close mode, skipping the share
					// layout.
					_showCloseButton(false);
				}
				break;
			}
		}

		/// <summary>
		/// Closes straight away when there is no shop offer. Otherwise it buys one auto-confirmed
		/// copy. The state handler is attached after the task is added to the session.
		/// </summary>
		private void _tryBuyItem()
		{
			if (  null == _shopItem || null == _shopItem)
			{
				close();
				return;
			}

			Logic.SimpleItemMallTradeTask task = new Logic.SimpleItemMallTradeTask();
			GameCore.getSession().addTask(task);
			task.itemDesc = _itemDesc;
			task.shopItem = _shopItem;
			task.count = 1;
			task.autoConfirmPurchase = true;
			task.stateChanged += (Logic.TradeTask.State newState) =>
			{
				switch (newState)
				{
				case Logic.TradeTask.State.Canceled:
				case Logic.TradeTask.State.Failed:
					close();
					break;
				// Once the purchase completes, the bought box is used unless its type is
				// CustomLotteryBox. The form closes on every handled outcome.
				case Logic.TradeTask.State.Completed:
					Logic.LogicSession session = GameCore.getSession();
					if (null != session &&
					    null != session.serverLocation)
					{
						_log.Debug("begin use item: {0}", _itemDesc.baseItemId);
						if( _itemDesc.type != ItemDecl.ItemTypes.CustomLotteryBox )
						{
							session.serverLocation.useInventoryItem(_itemDesc.baseItemId);
						}
					}
					close();
					break;
				}
			};
		}

		/// <summary>
		/// False without a box description; otherwise true when the inventory holds any items with
		/// the box's base id.
		/// </summary>
		private bool _haveAnotherOne()
		{
			return (null != _itemDesc && 0 != GameCore.getSession().playerData.description.inventory.countItems(_itemDesc.baseItemId));
		}

		/// <summary>
		/// Drives the reveal sequence once per frame.
		/// </summary>
		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			
			updateForm();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}
	}
}
