/*
 * Runs the node shop window for one map node, with item and unit buy panels, three scroll widgets,
 * a medal panel and a move-to-node button. At most one instance is tracked in the static _form:
 * Show opens it if none is tracked, and otherwise closes the tracked one and returns null. Each
 * form builds a NodeShopManager with a reference to itself. _init wires the manager's scroll and
 * buy handlers into the widgets and then starts the manager. The public change and set methods
 * only write to the bound widgets. The manager's updateGuiState is subscribed to session events
 * while the form is active.
 */
namespace Gui
{
	using Common.Logger;
    using Common;

    using UnityEngine;

    using math = System.Math;

	/// <summary> Node shop dialog window. </summary>
	public class NodeShopForm : Form
    {
        #region CLASS ATTRIBUTES

        [BindWidgetAttribute("unit_scroll")]                            private NodeShopScrollWidget _unitsScrollWidget;
        [BindWidgetAttribute("item_left_scroll")]                       private NodeShopScrollWidget _itemLeftScrollWidget;
        [BindWidgetAttribute("item_right_scroll")]                      private NodeShopScrollWidget _itemRigthScrollWidget;
        [BindWidgetAttribute("item_left")]                              private NodeShopItemWidget _itemLeftWidget;
        [BindWidgetAttribute("item_right")]                             private NodeShopItemWidget _itemRigthWidget;
        [BindWidgetAttribute("unit_left")]                              private NodeShopUnitWidget _unitLeftWidget;
        [BindWidgetAttribute("unit_right")]                             private NodeShopUnitWidget _unitRigthWidget;
        [BindWidgetAttribute("medal_of_valor")]                         private NodeShopMedalOfValorWidget _medalOfValorWidget;
        [BindWidgetAttribute("back_img")]                               private ImageWidget _nodeImageWidget;
        [BindWidgetAttribute("back_part_img")]                          private ImageWidget _nodeImagePartWidget;
        [BindWidgetAttribute("lock_widget")]                            private Widget _panelLockBuyWidget;
        [BindWidgetAttribute("move_button")]                            private ButtonExWidget _moveToButtonWidget;
        [BindWidgetAttribute("globalCloseBtn")]                         private ButtonWidget _closeButtonWidget;
        [BindWidgetAttribute("title")]                                  private RichTextWidget _titleWidget;

        /// <summary>
        /// Created in the constructor and set to null in OnDeactivate.
        /// </summary>
        private Logic.NodeShopManager _manager;
        private Logic.LogicSession _session = GameCore.getSession();
        
        #endregion

        #region CLASS CONSTANTS

		/// <summary>Type of form.</summary>
		public const string TypeName = "NodeShopForm";
		private static readonly Logger _log = Logger.@get(typeof(NodeShopForm));
        /// <summary>
        /// Holds the open instance; Show, close and OnDeactivate all update it.
        /// </summary>
        private static NodeShopForm _form = null;

		#endregion

		#region CTOR

        public NodeShopForm()
        {
            _manager = new Logic.NodeShopManager(this);

			if (GetType() == typeof(NodeShopForm))
				Reset();
        }

		#endregion

        #region PROPERTIES
        public static NodeShopForm Form
        {
            get { return NodeShopForm._form; }
            private set { NodeShopForm._form = value; }
        }

        public uint globalNodeId { get; private set; }

        #endregion

		#region OVERRIDED WIDGET METHODS

		/// <summary> Get form name. </summary>
		/// <returns> Form name. </returns>
		public override string GetTypeName() { return NodeShopForm.TypeName; }

        public override void OnActivate()
        {
            base.OnActivate();

            if (_session != null)
            {
                // Routes the session's GUI and hero updates to the manager, not to the form;
                // OnDeactivate removes both.
                _session.updatingGuiState += _manager.updateGuiState;
                _session.heroDescUpdated += _manager.updateGuiState;
            }

            // Reads each scroll widget's "scrolltext" attribute into its ScrollText; a missing
            // attribute is logged.
            _getCustomAttr(_unitsScrollWidget);
            _getCustomAttr(_itemLeftScrollWidget);
            _getCustomAttr(_itemRigthScrollWidget);
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            if (_session != null)
            {
                _session.updatingGuiState -= _manager.updateGuiState;
                _session.heroDescUpdated -= _manager.updateGuiState;
            }

            // Clearing _form here also covers deactivation that does not go through close(), so
            // the next Show opens a new form.
            _manager = null;
            _form = null;
        }

		/// <summary> Проверка нажатия на доступные элементы. </summary>
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{

			base.OnButtonEvent(theButton, theEvent, theParam);

			if (theEvent == ButtonEvent.Click)
			{
				if(theButton == _closeButtonWidget)
				{
					close();
				}
				else if(theButton == _moveToButtonWidget)
				{
					// Uses the manager's globalNodeId for the node selection, not the form's
					// property, and then closes the shop.
					Location.instance.tryNodeSelect(_manager.globalNodeId);
					close();
				}
			}
		}
        
		#endregion

        #region METHODS

        public void changeItemLeft(string image, string description, bool enableFlag, Loot.ItemDesc itemDesc)
        {
            _itemLeftWidget.change(image, description, enableFlag, itemDesc);
        }

        
        public void changeItemRigth(string image, string description, bool enableFlag, Loot.ItemDesc itemDesc)
        {
            _itemRigthWidget.change(image, description, enableFlag, itemDesc);
        }

        public void changeUnitLeft(string image, string description, bool enableFlag, Loot.ItemDesc itemDesc)
        {
			_unitLeftWidget.change(image, description, enableFlag, itemDesc);
        }

		public void changeUnitRigth(string image, string description, bool enableFlag, Loot.ItemDesc itemDesc)
        {
			_unitRigthWidget.change(image, description, enableFlag, itemDesc);
        }


		public void changeScrollItemLeft(Logic.NodeShopManager.ScrollState state)
		{
			_itemLeftScrollWidget.ScrollState = state;
		}

		public void changeScrollItemRigth(Logic.NodeShopManager.ScrollState state)
		{
			_itemRigthScrollWidget.ScrollState = state;
		}

		public void changeScrollUnit(Logic.NodeShopManager.ScrollState state)
		{
			_unitsScrollWidget.ScrollState = state;
		}

		public void setTitle(string textFormat)
		{
			_titleWidget.Format(new object[]{textFormat});
		}

		public void setBackImage(string imageId)
		{
			_nodeImageWidget.ImageId = imageId;
			// The second image id adds "_1" to the first, so "node_3" also loads "node_3_1".
			_nodeImagePartWidget.ImageId = imageId + "_1";
		}

		public void setLockPanelInfo(bool visible)
		{
			// The lock panel and the move button are always shown or hidden together.
			_panelLockBuyWidget.Visible = visible;
			_moveToButtonWidget.Visible = visible;
		}

		public void setMedalOfValorInfo(Logic.NodeDescription node)
		{
			_medalOfValorWidget.setInfo(node);
		}
		#endregion
		#region CLASS METHODS

		/// <summary> Показ окна.</summary>
		/// <returns>Return form</returns>
		public static NodeShopForm Show(uint globalNodeId)
        {
			// Acts as a toggle: a call while a form is tracked closes it and returns null instead
			// of opening a second one.
			if(_form == null)
            {
				_form = Manager.Singleton.ActivateForm(NodeShopForm.TypeName, true) as NodeShopForm;
                _form._init(globalNodeId);
                return _form;
            }
            close();
            return null;
		}

		public static void close()
		{
			if(_form != null)
			{
                Manager.Singleton.DeactivateForm(_form);
				_form = null;
			}
		}
        
        #endregion

		/// <summary>
		/// Checks the left item, the right item, the left unit and the right unit in that order,
		/// and returns the first button found for itemId.
		/// </summary>
		public ButtonWidget getItemButton(uint itemId)
		{
			ButtonWidget _button = null;

			if(_itemLeftWidget.getButtonByItemId(itemId, out _button))
			{
				return _button;
			}
			else if(_itemRigthWidget.getButtonByItemId(itemId, out _button))
			{
				return _button;
			}
			else if(_unitLeftWidget.getButtonByItemId(itemId, out _button))
			{
				return _button;
			}
			else if(_unitRigthWidget.getButtonByItemId(itemId, out _button))
			{
				return _button;
			}

			return _button;
		}

		/// <summary>
		/// The node id is stored before the widgets are wired, and _manager.init() runs last, so
		/// all handlers and the lock panel are set before the manager starts.
		/// </summary>
		private void _init(uint globalNodeId)
        {
            this.globalNodeId = globalNodeId;

			_itemLeftScrollWidget.init(_manager.scrollLeftItem,
			                           "NSH_Scroll_Item_Tooltip_Left",
			                           "NSH_Scroll_Item_Tooltip_Rigth");
			_unitsScrollWidget.init(_manager.scrollUnits,
			                        "NSH_Scroll_Unit_Tooltip_Left",
			                        "NSH_Scroll_Unit_Tooltip_Rigth");

			_itemRigthScrollWidget.init(_manager.scrollRigthItem,
			                            "NSH_Scroll_Item_Tooltip_Left",
			                            "NSH_Scroll_Item_Tooltip_Rigth");
			
			setLockPanelInfo(true);


			_itemLeftWidget.init(_manager.buyLeftItem);
			_itemRigthWidget.init(_manager.buyRigthItem);
			_unitLeftWidget.init(_manager.buyLeftUnit);
			_unitRigthWidget.init(_manager.buyRigthUnit);
			
            _manager.init();
        }

		private void _getCustomAttr(NodeShopScrollWidget scroll)
		{
			string customAttr = string.Empty;

			// GetAttribute fills customAttr only when it reports success; otherwise ScrollText is
			// left unchanged.
			if(scroll.GetAttribute("scrolltext", ref customAttr))
			{
				scroll.ScrollText = customAttr;
			}
			else
			{
				_log.Error("NodeShopForm._getCustomAttr(): can't get custom attribute('{0}') for '{1}'", "scrolltext", scroll.Name);
			}
		}
    }
}
