/*
 * Shows one entry in the premium shop list: a buy button that wraps a
 * ShopItemPremiumContentWidget, plus the item name. OnAddedToParent takes the content widget from
 * the button and subscribes to button events. setItem, which needs that step done first, passes
 * the item to the content widget and sets the name. A click queues a trade task; hovering shows a
 * tooltip whose placeholders come from the content widget's resolveContextKey. The nested
 * ShopItemButton blinks into its Active state while the entry is selected.
 */
using System;

using Logic;

using Common;
using Gui;
using SharedTypes;
using UnityEngine;

using Log = Common.Logger.Logger;

namespace Gui
{
    /** Класс, который используется для отображения элемента внутри ShopItemsListWidget */
    public class ShopItemPremiumWidget : CustomWidget, IToolTipOwner
    {
        public const string TypeName = "ShopItemPremiumWidget";
        public const string _resItemsFolder = "textures/";
        private const string _resShopInterfaceFolder = "textures/interface/shop/";

        /// <summary>
        /// The session is captured when the widget is constructed and is read later by
        /// updateGuiState.
        /// </summary>
        private Logic.LogicSession _session = GameCore.getSession();

		private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ShopItemPremiumWidget));
		

		public class ShopItemButton : ButtonComplexWidget
		{
            public const string TypeName = "ShopItemPremiumWidget.button";
			/// <summary>
			/// Length in seconds of each on or off phase of the selection blink.
			/// </summary>
			protected const float _timerLimit = 0.3f;

			public ShopItemPremiumWidget shopItemPremiumWidget;

			protected float _timer;

			public ShopItemButton()
			{
                if ((object)base.GetType() == (object)typeof(ShopItemButton)) 
                {
                    Reset();
                }

				AddChild(contentSizer);
			}

			/// <summary>
			/// Convert.ToInt32 rounds to the nearest number, so the blink is on when _timer/0.3
			/// rounds to an odd number. Example: 0.1s gives 0.33, which rounds to 0 (off); 0.4s
			/// gives 1.33, which rounds to 1 (on); 0.5s gives 1.67, which rounds to 2 (off).
			/// </summary>
			protected bool _bCheckBlink
			{
				get
				{
					int _n = System.Convert.ToInt32(_timer/_timerLimit);	
					return _n % 2 == 1;
				}
			}

			protected override ButtonState GetState()
			{
				if (shopItemPremiumWidget != null && shopItemPremiumWidget.Selected && _bCheckBlink)
				{
					return ButtonState.Active;
				}

				return base.GetState();
			}

			/// <summary>
			/// The timer advances and redraws only while the entry is selected; it is never reset,
			/// so the blink picks up from its old phase on the next selection.
			/// </summary>
			public override void OnUpdate(float delta)
			{
				base.OnUpdate(delta);
				
				if (shopItemPremiumWidget != null && shopItemPremiumWidget.Selected)
				{
					_timer += delta;
					Invalidate();
				}
			}


		}

        public ShopItemPremiumWidget()
        {
            if ((object)base.GetType() == (object)typeof(ShopItemPremiumWidget))
            {
                Reset();
            }
        }

		[BindWidget("buyButton")]
		private ShopItemButton _buyBtn;

		[BindWidget("name")]
        private RichTextWidget _nameWidget;
		
	    private ShopItemPremiumContentWidget _internalWidget;
        #region Tooltip

		/// <summary>
		/// The pointer counts as over the owner only while the button is also enabled.
		/// </summary>
		bool IToolTipOwner.IsMouseOver { get { return _buyBtn.IsMouseOver && _buyBtn.Enabled; } }

        protected ToolTipData mToolTip = new ToolTipData();

        [BindAttribute("tooltip_form")]
        protected string mToolTipName = string.Empty;
        [BindAttribute("tooltip")]
        protected string mToolTipText { get { return mToolTip.TextId; } set { mToolTip.TextId = value; } }
        [BindAttribute("tooltip_delay")]
        protected float mToolTipDelay = 0.3F;

        public string ToolTipName
        {
            get { return mToolTipName; }
            set { mToolTipName = value; }
        }

        public float ToolTipDelay
        {
            get { return mToolTipDelay; }
            set { mToolTipDelay = value; }
        }

        #endregion
		#region Properties

		public Loot.ItemDesc itemDesc { get; private set; }

		#endregion

		#region Public properties

	    public SharedTypes.ItemForCredits2 premiumShopItem { get; protected set; }
		
		/// <summary>
		/// Setting this also links the button back to this widget so it can blink. Before
		/// OnAddedToParent, _internalWidget is null: the getter returns false and the value is
		/// dropped.
		/// </summary>
		public bool Selected 
		{
			get {return _internalWidget == null ? false : _internalWidget.Selected;}
			
			set 
			{ 
				_buyBtn.shopItemPremiumWidget = this;
				
				if (_internalWidget != null)
				{
					_internalWidget.Selected = value;
				}
			}
		}
		#endregion

        public ToolTipData ToolTip { get { return mToolTip; } }

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();

			// The content widget is the button's internalWidget; setItem and _showTooltip use it
			// without a null check.
			_internalWidget = _buyBtn.internalWidget as ShopItemPremiumContentWidget;

			_buyBtn.Listener += OnButtonEvent;
		}


		protected bool mItemLocked = false;

        internal void setItem(SharedTypes.ItemForCredits2 desc, Loot.ItemDesc itemDesc)
		{
			premiumShopItem = desc;
			this.itemDesc    = itemDesc;

            _internalWidget.setItem(desc, itemDesc);

			_updateWidget();	
		}
        
        /// <summary>
        /// Strips the extension at the first '.' and any leading '/', then adds the "textures/"
        /// prefix, e.g. "/units_avatars/archer.png" becomes "textures/units_avatars/archer". The
        /// name must contain a '.', because Substring is given IndexOf's result directly.
        /// </summary>
        public static void setItemImage(ImageWidget imageWidget, Widget owner, string itemDescIcon,bool bAlignToCenter)
        {
			if (!string.IsNullOrEmpty(itemDescIcon))
			{
				itemDescIcon = itemDescIcon.Substring(0,itemDescIcon.IndexOf("."));
				itemDescIcon = itemDescIcon.TrimStart(new char[] {'/'});
				imageWidget.ImageId = _resItemsFolder + itemDescIcon;
				
				// Centres the image inside the owner at the image's own size. Example: owner
				// 100x80 and image 60x40 give position (20,20).
				if (bAlignToCenter)
				{
					imageWidget.OnUpdateState();
					
					int iWidth = imageWidget.Image.Width;
					int iHeight = imageWidget.Image.Height;
					
					int bWidth = owner.Width;
					int bHeight = owner.Height;
					
					int width = (bWidth - iWidth)/2;
					int height = (bHeight - iHeight)/2;
					
					imageWidget.Position = new Geom2d.Vector(width,height);
					imageWidget.Size = new Geom2d.Size(iWidth, iHeight);
				}
			}
        }

        /// <summary>
        /// mItemLocked is always left false here, so the normal tooltip template is the one used;
        /// the name is hidden when there is no shop entry.
        /// </summary>
        private void _updateWidget()
		{
			mItemLocked  = false;

            _nameWidget.Visible = premiumShopItem != null;
			
            if (premiumShopItem == null || itemDesc == null)
			{
				return;
			}

			mItemLocked = false;
            _nameWidget.Format(itemDesc.name);
		}

		// Ивент обработчики
        public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            if (theButton == _buyBtn)
            {
                if (theEvent == ButtonEvent.Click)
                {
                    // A click adds a trade task for this item and shop entry to the session.
                    SimpleItemMallTradeTask task = new SimpleItemMallTradeTask();
                    GameCore.getSession().addTask(task);
                    task.itemDesc = itemDesc;
                    task.shopItem = premiumShopItem;
                }
				else if (theEvent == ButtonEvent.MouseIn)
				{
					_showTooltip();
				}
				else if (theEvent == ButtonEvent.MouseLeave)
				{
					_hideTooltip();
				}
            }
        }

        private void _hideTooltip()
		{
			Gui.ToolTip.Hide(ToolTipName);
		}

		private void _showTooltip()
		{
            if( mItemLocked )
                _showTooltip(_template_LockedTooltip);
            else
                _showTooltip(_template_Tooltip);
		}

		/// <summary>
		/// The tooltip resolves placeholders through the content widget, so it supports the same
		/// keys as the price and accent text. It is anchored at the horizontal centre of the
		/// widget's top edge.
		/// </summary>
		private void _showTooltip(string _template)
		{
			if (itemDesc == null)
			{
				return;
			}
			
			ToolTip.Context = new Common.ContextKeyResolver(_internalWidget.resolveContextKey);
			ToolTip.TextId = _template;
			
			ToolTipForm toolTip = Gui.ToolTip.Show(this, new Geom2d.Vector(WorldPosition.X + Width/2, WorldPosition.Y), ToolTipName, ToolTipDelay);
			toolTip.HorzAlign = Graphics.HorzAlign.center;
			toolTip.Invalidate();
		}

        /// <summary>
        /// The button is enabled only when the session is waiting neither for a battle start nor
        /// for a trade result, the item is not locked, and ShopHelper.canBuy agrees.
        /// </summary>
        public void updateGuiState()
        {
            if( _buyBtn != null )
                _buyBtn.Enabled = !_session.waitingForStartBattle &&
	                             !_session.waitingForTradeOperationResult &&
	                             !mItemLocked &&
	                             ShopHelper.canBuy(uint.MaxValue, itemDesc, null, premiumShopItem);
        }
		
		public override void  OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			// Прячем по необходимости, т.к. подросток не обрабатывает MooseOut после смещения виджета. Баг подростка!
			if(Manager.Singleton.TouchScrolling)
				_hideTooltip();
		}

        private const string _template_Tooltip = "PS_ItemTooltip";
        private const string _template_LockedTooltip = "PS_ItemUnavaliableTooltip";
    }
}
