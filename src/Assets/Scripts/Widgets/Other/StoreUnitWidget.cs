/*
 * Renders one unit slot in store, stack or shop mode and passes mouse and drag input to an
 * optional drag-drop ruler and to click and selection callbacks. Each init method hands its
 * arguments to _init, which loads the upgraded unit description from the session, derives the
 * stack limit from leadership and morale, and calls _fillUnitInfo. _fillUnitInfo picks the icon,
 * border tier and enabled state, and _updateWidgets then writes them into the bound child widgets.
 * _updateWidgets, _updateUpgradeState and _updateMoralityState touch child widgets only after
 * OnAddedToParent sets _bControlsInited, so values stored earlier are applied by that call. Hover,
 * click and button events rerun _updateFullInfoState and then _updateActionState, which decide
 * whether the info button, action button and upgrade marks show.
 */
using System;
using System.Collections.Generic;
using Common;
using DataStructs;
using DataStructs.UpgradeUnit;
using ZENRAVIA.Server.Times;
using Logic;
using SharedTypes;
using UnityEngine;
using Object = UnityEngine.Object;
using Units;

namespace Gui
{

	public class StoreUnitWidget : CustomWidget, IBlinker, IDragDropElement, IToolTipOwner, Gui.Interfaces.IMouseEventsSubscriber
	{
		public enum Mode
		{
			Unknown = -1,
			Store,
			Stack,
			Shop
		}

		public enum SizeType
		{
			Unknown = -1,
			Big,
			Small
		}

		public enum StoreUnitEvent
		{
			MouseEnter,
			MouseLeave
		}

		public enum ActionType
		{
			None,
			Resurrect,
			Feed,
			NONE = None,
			Buy = None	// the plain purchase, no resurrection or feeding
		}

		public enum LockIconType
		{
			None,
			Army,
			Garrison
		}

		public delegate void mouseButtonClick(StoreUnitWidget widget, KeyCode theKey, Geom2d.Vector thePos, int theClickCount);

		public delegate void selectEvent(StoreUnitWidget widget, bool bSelected);

		public const string TypeName = "store_unit";

		private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(StoreUnitWidget));

		/// <summary>
		/// Form names indexed by SizeType: Big picks element 0 and Small picks element 1.
		/// _preConstructWidget maps a form name back to its index, and GetTypeName maps a size
		/// forward to its name.
		/// </summary>
		private static string[] _forms = new string[2] { "store_unit_big", "store_unit_small" };

		/// <summary>
		/// Placeholder backgrounds per tier, used by _fillUnitInfo when no unit description is
		/// loaded; a tier outside the array falls back to element 0.
		/// </summary>
		private static string[] _iconBack = new string[3] { "unit_back_tir1", "unit_back_tir2", "unit_back_tir3" };

		/// <summary>
		/// Border images indexed first by borderSize and then by _borderId. _borderId is tier + 1,
		/// so tiers 0 to 2 pick elements 1 to 3. The last element is the coming-soon border, which
		/// _updateWidgets picks directly.
		/// </summary>
		private static string[][] _imgBorder = new string[2][]
		{
			new string[5] { "unit_border", "unit_border_t1", "unit_border_t2", "unit_border_t3", "unit_border_small_coming_soon" },
			new string[5] { "unit_border_small", "unit_border_t1_small", "unit_border_t2_small", "unit_border_t3_small", "unit_border_small_coming_soon" }
		};

		/// <summary>
		/// Count plank images indexed by the same _borderId as the border, so tier 0 gives element
		/// 1.
		/// </summary>
		private static string[] _imgCountPlank = new string[4] { "unit_border_pl", "unit_border_t1pl", "unit_border_t2pl", "unit_border_t3pl" };

		/// <summary>
		/// Class icons with three tiers per class in a row: _updateWidgets reads element unitClass
		/// * 3 + unitTier, so class 2 at tier 1 gives element 7.
		/// </summary>
		private static string[] _unitIcons = new string[15]
		{
			"unit_icon_gunner_t1", "unit_icon_gunner_t2", "unit_icon_gunner_t3", "unit_icon_warrior_t1", "unit_icon_warrior_t2", "unit_icon_warrior_t3", "unit_icon_defender_t1", "unit_icon_defender_t2", "unit_icon_defender_t3", "unit_icon_mage_t1",
			"unit_icon_mage_t2", "unit_icon_mage_t3", "unit_icon_support_t1", "unit_icon_support_t2", "unit_icon_support_t3"
		};

		private const string _resFormFolder = "textures/interface/army_manager/";

		public const string resUnitsFolder = "textures/units/";

		[BindWidget("icon")]
		public ImageWidget _iconWidget;

		[BindWidget("lock_tooltip")]
		protected HintAreaWidget _lockTooltip;

		[BindWidget("border")]
		protected ImageWidget _border;

		[BindWidget("count_plank")]
		protected ImageWidget _count_plank;

		[BindWidget("selector")]
		protected ImageWidget _selector;

		[BindWidget("disable")]
		protected ImageWidget _disable;

		[BindWidget("count")]
		protected RichTextWidget _count;

		[BindWidget("stackInfo")]
		protected RichTextWidget _stackInfo;

		[BindWidget("upgrade")]
		protected ImageWidget _upgradeImage;

		[BindWidget("upgrade_tooltip")]
		protected HintAreaWidget _upgradeTooltip;

		[BindWidget("upgrade_active")]
		protected ImageWidget _upgradeActive;

		[BindWidget("question")]
		protected ImageWidget _question;

		[BindWidget("garrisonIconCtrl")]
		protected Widget _garrisonIconCtrl;

		[BindWidget("armyIconCtrl")]
		protected Widget _armyIconCtrl;

		[BindWidget("info")]
		protected ButtonWidget _info;

		[BindWidget("info_button")]
		protected ButtonWidget _infoButton;

		[BindWidget("action_button")]
		protected ButtonWidget _actionButton;

		[BindWidget("sale_gizmo")]
		protected ImageWidget _saleGizmo;

		[BindWidget("morality_max")]
		protected ButtonWidget moralityMax;

		[BindWidget("morality_positiove")]
		protected ButtonWidget moralityPos;

		[BindWidget("morality_negative")]
		protected ButtonWidget moralityNeg;

		[BindWidget("morality_min")]
		protected ButtonWidget moralityMin;

		[BindWidget("morality_value")]
		protected RichTextWidget moralityValue;

		[BindWidget("moral_tooltip")]
		protected HintAreaWidget _moralTooltip;

		public ArmyUnitInfoWidget externalInfoWidget;

		protected ToolTipData mToolTip = new ToolTipData();

		[BindAttribute("tooltip_form")]
		protected string mToolTipName = string.Empty;

		[BindAttribute("tooltip_delay")]
		protected float mToolTipDelay = 0.3f;

		protected Geom2d.Vector mTooltipPosition = new Geom2d.Vector(0, 0);

		public bool FixedTooltipPosition = false;

		public bool NeedShowFullInfo;

		/// <summary>
		/// Explicit border size; while it is null, borderSize falls back to the numeric value of
		/// size.
		/// </summary>
		public System.Nullable<int> _borderSize = null;

		private bool _showUpgrades = true;

		private bool _showRuleButtons = true;

		private bool _mouseOverWidget = false;

		private bool _locked = false;

		/// <summary>
		/// Set in _fillUnitInfo when the slot is locked and the credit shop has no matching item.
		/// In that state the icon, count plank, overlay, info and selector are hidden and the
		/// coming-soon border is used.
		/// </summary>
		private bool _isComingSoon = false;

		private bool _bEnable = false;

		private bool _bSelected = false;

		/// <summary>
		/// Index into the border and plank arrays, set by _fillUnitInfo to tier + 1.
		/// </summary>
		private int _borderId = 0;

		private bool _showGarrisonIcon = false;

		private bool _bAllowDrop = false;

		private bool _bControlsInited = false;

		/// <summary>
		/// Feed or Resurrect make _needShowAction true, which shows the action button on hover and
		/// hides the sale mark and upgrade marks; Feed also hides the count and its plank. Buy
		/// shares the value of None, so the two cannot be told apart.
		/// </summary>
		public ActionType CurrentActionType = ActionType.None;

		private bool _bInfoShown = false;

		private Geom2d.Vector _aBeginPos;

		private IDragDropRuler _ruler;

		public string ActionToolTip = string.Empty;

		/// <summary>
		/// Captured once at construction; when it is null, _init skips loading the description and
		/// filling the widget.
		/// </summary>
		private Logic.LogicSession _session = GameCore.getSession();

		public mouseButtonClick clickListener;

		public selectEvent selectListener;

		private bool _blinking;

		/// <summary>
		/// Explicit members for an external mouse listener. Only button-down reacts: it shows the
		/// external info panel and reports which lock icon is visible.
		/// </summary>
		Gui.Interfaces.MouseListener Gui.Interfaces.IMouseEventsSubscriber.Listener { get; set; }

		void Gui.Interfaces.IMouseEventsSubscriber.MouseButtonUp(KeyCode theKey, Geom2d.Vector theWorldPos)
		{
		}

		void Gui.Interfaces.IMouseEventsSubscriber.MouseButtonDown(KeyCode theKey, Geom2d.Vector theWorldPos)
		{
			showInfo();
			_trySendLockIconType();
		}

		void Gui.Interfaces.IMouseEventsSubscriber.MouseButtonClick(KeyCode theKey, Geom2d.Vector theWorldPos, int theClickCount)
		{
		}

		/// <summary>
		/// Receives the lock icon type on mouse-down; Reset and OnRemovedFromParent clear it.
		/// </summary>
		public Action<LockIconType> onSendLockIconType { get; set; }

		protected string mToolTipText
		{
			get
			{
				return mToolTip.TextId;
			}
			set
			{
				mToolTip.TextId = value;
			}
		}

		public string ToolTipName
		{
			get
			{
				return mToolTipName;
			}
			set
			{
				mToolTipName = value;
			}
		}

		public float ToolTipDelay
		{
			get
			{
				return mToolTipDelay;
			}
			set
			{
				mToolTipDelay = value;
			}
		}

		/// <summary>
		/// Selects the row of _imgBorder. Example: a Small widget with no explicit value reads 1,
		/// and a bound attribute can override that.
		/// </summary>
		[BindAttribute("borderSize")]
		public int borderSize
		{
			get
			{
				if (!_borderSize.HasValue)
				{
					return (int)size;
				}
				return _borderSize.Value;
			}
			set
			{
				_borderSize = value;
			}
		}

		public bool showUpgrades
		{
			get
			{
				return _showUpgrades;
			}
			set
			{
				_showUpgrades = value;
				_updateUpgradeState();
			}
		}

		public bool showRuleButtons
		{
			get
			{
				return _showRuleButtons;
			}
			set
			{
				_showRuleButtons = value;
			}
		}

		public bool showGarrisonIcon
		{
			get
			{
				return _showGarrisonIcon;
			}
			set
			{
				_showGarrisonIcon = value;
				_updateIcon();
			}
		}

		public ToolTipData ToolTip
		{
			get
			{
				return mToolTip;
			}
		}

		public Geom2d.Vector TooltipPosition
		{
			get
			{
				return mTooltipPosition;
			}
			set
			{
				mTooltipPosition = value;
			}
		}

		/// <summary>
		/// True only for Feed and Resurrect, so None and Buy never count as an action.
		/// </summary>
		private bool _needShowAction
		{
			get
			{
				return CurrentActionType == ActionType.Feed || CurrentActionType == ActionType.Resurrect;
			}
		}

		public bool showBackInfo { get; set; }

		public bool infinitShopCount { get; set; }

		public uint creatureUid { get; private set; }

		public uint stackId { get; private set; }

		public Mode mode { get; private set; }

		public SizeType size { get; private set; }

		public uint storeCount { get; private set; }

		public uint limitCount { get; private set; }

		public UnitTir unitTier { get; private set; }

		public UnitTir stackTier { get; private set; }

		public uint leadership { get; private set; }

		public bool AllowDrop
		{
			get
			{
				return _bAllowDrop;
			}
			set
			{
				_bAllowDrop = value;
			}
		}

		public bool blinking
		{
			get
			{
				return _blinking;
			}
			set
			{
				_blinking = value;
				if (_blinking)
				{
					this.startBlink();
				}
				else
				{
					this.stopBlink();
				}
			}
		}

		public BlinkStrategy blinkStrategy { get; set; }

		public StoreUnitWidget(string formName)
		{
			_preConstructWidget(formName);
			// Reset runs here only when the instance is exactly this class, so a derived class
			// skips this reset in its constructor.
			if (GetType() == typeof(StoreUnitWidget))
			{
				Reset();
			}
		}

		public StoreUnitWidget(SizeType _size)
		{
			_preConstructWidget(_size);
			if (GetType() == typeof(StoreUnitWidget))
			{
				Reset();
			}
		}

		/// <summary>
		/// Returns the widget to an empty state: callbacks are dropped, back info is shown and the
		/// shop count is finite. _init is then called with uint.MaxValue and MAX_VAL sentinels, so
		/// no description is loaded.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			onSendLockIconType = null;
			clickListener = null;
			selectListener = null;
			showBackInfo = true;
			infinitShopCount = false;
			_init(null, uint.MaxValue, Mode.Unknown, uint.MaxValue, UnitTir.MAX_VAL, uint.MaxValue, 0u, null, null);
		}

		/// <summary>
		/// Sets size from a single argument: a string is matched against _forms, and a SizeType is
		/// taken as is. Any other argument count or type, or a string matching no form, leaves size
		/// at its default of Big, the enum's zero value.
		/// </summary>
		public void _preConstructWidget(params object[] list)
		{
			if (list == null || list.Length != 1)
			{
				return;
			}
			object obj = list[0];
			if (obj.GetType() == typeof(string))
			{
				string text = (string)obj;
				for (int i = 0; i < _forms.Length; i++)
				{
					if (_forms[i] == text)
					{
						size = (SizeType)i;
						break;
					}
				}
			}
			else if (obj.GetType() == typeof(SizeType))
			{
				size = (SizeType)(int)obj;
			}
		}

		public override string GetTypeName()
		{
			return GetTypeName(size);
		}

		/// <summary>
		/// Unknown maps to an empty name; any other value indexes _forms.
		/// </summary>
		public static string GetTypeName(SizeType _size)
		{
			if (_size == SizeType.Unknown)
			{
				return string.Empty;
			}
			return _forms[(int)_size];
		}

		public static bool isSupportedForm(string formName)
		{
			for (int i = 0; i < _forms.Length; i++)
			{
				if (_forms[i] == formName)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Shop slots have no ruler, callbacks or leadership limit, so limitCount stays
		/// uint.MaxValue and the count is shown without a limit.
		/// </summary>
		internal void initShopItem(uint _creatureUid, uint _shopCount)
		{
			_init(null, _creatureUid, Mode.Shop, _shopCount, UnitTir.MAX_VAL, uint.MaxValue, 0u, null, null);
		}

		/// <summary>
		/// The locked flag is stored before _init so that _fillUnitInfo, called at the end of
		/// _init, already sees it.
		/// </summary>
		public void initStoreItem(IDragDropRuler _ruler, uint _creatureUid, uint _storeCount, UnitTir _stackTir, mouseButtonClick unitButtonClick, selectEvent unitSelect, bool locked)
		{
			_locked = locked;
			_init(_ruler, _creatureUid, Mode.Store, _storeCount, _stackTir, uint.MaxValue, 0u, unitButtonClick, unitSelect);
		}

		/// <summary>
		/// Stack mode with a positive leadership limit is the only init path in which _init
		/// computes limitCount and leadership.
		/// </summary>
		public void initStackItem(IDragDropRuler _ruler, uint _creatureUid, uint _storeCount, UnitTir _stackTir, uint _stackId, uint _leadershipLimit, mouseButtonClick unitButtonClick, selectEvent unitSelect)
		{
			_init(_ruler, _creatureUid, Mode.Stack, _storeCount, _stackTir, _stackId, _leadershipLimit, unitButtonClick, unitSelect);
		}

		/// <summary>
		/// Shared by every init path: copies the arguments into the public properties, resets
		/// leadership and limit, enables dragging and appends the callbacks. When a session exists,
		/// it also loads the description, computes the stack limit and fills the widget. unitTier
		/// starts equal to the stack tier and is replaced by the description's tier once that
		/// loads.
		/// </summary>
		private void _init(IDragDropRuler _ruler, uint _creatureUid, Mode _mode, uint _storeCount, UnitTir _stackTir, uint _stackId, uint _leadershipLimit, mouseButtonClick unitButtonClick, selectEvent unitSelect)
		{
			creatureUid = _creatureUid;
			mode = _mode;
			storeCount = _storeCount;
			stackTier = _stackTir;
			unitTier = stackTier;
			leadership = 0u;
			limitCount = uint.MaxValue;
			stackId = _stackId;
			canDrag = true;
			this._ruler = _ruler;
			// Callbacks are combined with those already held rather than replacing them; Reset
			// clears them, so an init after Reset starts with one handler each.
			if (unitButtonClick != null)
			{
				clickListener = (mouseButtonClick)Delegate.Combine(clickListener, new mouseButtonClick(unitButtonClick));
			}
			if (unitSelect != null)
			{
				selectListener = (selectEvent)Delegate.Combine(selectListener, new selectEvent(unitSelect));
			}
			if (_session != null)
			{
				if (creatureUid != uint.MaxValue)
				{
					_loadUnitDescription(creatureUid);
				}
				// Morale adjusts the leadership budget: positive morale adds the per-tier bonus
				// fraction, minimum morale sets the fraction to -1, and any other morale adds
				// nothing.
				if (_leadershipLimit > 0 && unitDesc != null)
				{
					float num = ((!(_session.playerData.description.listMoralCreatures.getCreatureMoral(creatureUid, (float)_session.playerData.description.impacts.maxMoralAbsModifier) > 0f)) ? 0f : BaseCoefficients.getIncreaseCreatureStackLeadershipMoralByTier(stackTier));
					if (_session.playerData.description.listMoralCreatures.isCreatureMoralMin(creatureUid))
					{
						num = -1f;
					}
					// The product is cast to an integer before the integer division. Example: a
					// limit of 1000 with a bonus of 0.2 gives 1200, and a cost of 30 per unit
					// gives limitCount 40. At minimum morale the product is 0, and so is
					// limitCount.
					limitCount = (uint)((float)_leadershipLimit * (1f + num)) / unitDesc.leaderShipCost;
					leadership = unitDesc.leaderShipCost * storeCount;
				}
				// Without an explicit stack tier, the border follows the unit's own tier.
				if (stackTier == UnitTir.MAX_VAL)
				{
					stackTier = unitTier;
				}
				_fillUnitInfo();
			}
		}

		/// <summary>
		/// Refreshes the count and lock state without reloading the description.
		/// </summary>
		public void updateStoreItem(uint _storeCount, bool locked)
		{
			storeCount = _storeCount;
			_locked = locked;
			_fillUnitInfo();
		}

		public ArmyUnit unitDesc { get; private set; }

		public bool Select
		{
			get
			{
				return _bSelected;
			}
			set
			{
				if (_bSelected != value)
				{
					_bSelected = value;
					_updateSelectionWidget();
				}
			}
		}

		/// <summary>
		/// Button handlers are attached here and the widget is refilled, because _updateWidgets
		/// does nothing until _bControlsInited is set.
		/// </summary>
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			_info.Listener += OnButtonEvent;
			_infoButton.Listener += OnButtonEvent;
			_actionButton.Listener += OnButtonEvent;
			_bControlsInited = true;
			_fillUnitInfo();
		}

		/// <summary>
		/// Detaches the same three handlers; _bControlsInited stays true.
		/// </summary>
		public override void OnRemovedFromParent()
		{
			base.OnRemovedFromParent();
			_info.Listener -= OnButtonEvent;
			_infoButton.Listener -= OnButtonEvent;
			_actionButton.Listener -= OnButtonEvent;
			onSendLockIconType = null;
		}

		/// <summary>
		/// Builds the unit description with the player's upgrades and equipment. Upgrades are left
		/// out when _showUpgrades is false, and both are passed as null when no player description
		/// exists. When no description is found, the error is logged and unitDesc becomes null, so
		/// the placeholder back image is shown.
		/// </summary>
		private void _loadUnitDescription(uint uid)
		{
			SharedTypes.UpgradeUnitDataList upgradeUnitDataList = null;
			if (_showUpgrades && _session.playerData != null && _session.playerData.description != null)
			{
				upgradeUnitDataList = _session.playerData.description.listUpgradeCreatures;
			}
			unitDesc = UpgradeUnitManager.getInstanceDescription(uid, upgradeUnitDataList, (_session.playerData != null && _session.playerData.description != null) ? _session.playerData.description.equipment : null);
			if (unitDesc == null)
			{
				_log.ErrorA("Army description id {0} not found", uid);
				return;
			}
			unitTier = unitDesc.tier;
			Name = unitDesc.shortcut;
		}

		/// <summary>
		/// Picks the icon, enabled flag and border tier, then sets the sale mark and the
		/// coming-soon flag from the credit shop before _updateWidgets applies them. Without a
		/// description the tier's back image is used and the slot stays enabled. With one, a store
		/// or stack slot with a zero count is disabled. Stack mode takes the tier from the unit,
		/// and other modes take it from the stack tier.
		/// </summary>
		private void _fillUnitInfo()
		{
			string icon = string.Empty;
			_bEnable = true;
			_borderId = 0;
			int num = (int)stackTier;
			if (unitDesc == null)
			{
				if (num < 0 || num >= _iconBack.Length)
				{
					num = 0;
				}
				icon = _resFormFolder + _iconBack[num];
			}
			else
			{
				_bEnable = mode == Mode.Shop || storeCount != 0;
				icon = resUnitsFolder + unitDesc.icon;
				if (mode == Mode.Stack)
				{
					num = (int)unitTier;
				}
			}
			if (_saleGizmo != null)
			{
				_saleGizmo.Visible = false;
			}
			// The sale mark and the coming-soon flag change only when the player has credit-shop
			// items; otherwise _isComingSoon keeps its previous value.
			if (_session != null && _session.playerData != null && _session.playerData.itemsForCredits != null)
			{
				ItemForCredits2 creatureCorrespondedItemForClients = _session.playerData.itemsForCredits.getCreatureCorrespondedItemForClients(creatureUid, _session.playerData.description.level, _session.playerData.description.payLastUnixTime);
				if (_saleGizmo != null)
				{
					_saleGizmo.Visible = !_needShowAction && creatureCorrespondedItemForClients != null && ShopHelper.haveDiscount(creatureCorrespondedItemForClients);
				}
				_isComingSoon = _locked && creatureCorrespondedItemForClients == null;
			}
			// Example: tier 2 gives _borderId 3, which picks the t3 border and plank.
			_borderId = num + 1;
			_updateWidgets(icon);
		}

		/// <summary>
		/// Writes the computed state into the child widgets; it does nothing before OnAddedToParent
		/// binds them.
		/// </summary>
		private void _updateWidgets(string icon)
		{
			if (_bControlsInited)
			{
				_iconWidget.ImageId = icon;
				_border.ImageId = _resFormFolder + _imgBorder[borderSize][_borderId];
				_count_plank.ImageId = _resFormFolder + _imgCountPlank[_borderId];
				_updateSelectionWidget();
				// The dim overlay shows when the slot is disabled, when a described unit is
				// locked, or when dragging is not allowed.
				_disable.Visible = !_bEnable || _bEnable && unitDesc != null && _locked || !canDrag;
				_question.Visible = false;
				// The count and its plank show unless this is a shop slot with an unlimited count
				// or the action is Feed. The count is also hidden when the slot is locked, and the
				// plank when there is no description.
				_count.Visible = ((mode != Mode.Shop || mode == Mode.Shop && !infinitShopCount) && !(CurrentActionType == ActionType.Feed)) ? true : false;
				_count.Visible &= !_locked;
				_count_plank.Visible = ((mode != Mode.Shop || mode == Mode.Shop && !infinitShopCount) && !(CurrentActionType == ActionType.Feed)) ? true : false;
				_count_plank.Visible &= unitDesc != null;
				_stackInfo.Visible = unitDesc == null;
				if (unitDesc != null)
				{
					// A slot with a computed limit shows both count and limit; other slots show
					// the count alone.
					string text = ((limitCount != uint.MaxValue) ? Common.TextManager.Singleton.ParseAndFormat("AM_UnitStackCount", storeCount, limitCount) : Common.TextManager.Singleton.ParseAndFormat("AM_UnitStoreCount", storeCount));
					_count.Text = text;
					string classIcon = _unitIcons[(int)unitDesc.unitClass * 3 + (int)unitTier];
					_info.ImageId = _resFormFolder + classIcon;
					if (!_locked)
					{
						// The class tooltip is set only when the slot is unlocked; a locked slot
						// keeps its previous text.
						_info.ToolTip.TextId = "AM_Unit_Class_Name_" + unitDesc.unitClass;
					}
				}
				else if (showBackInfo)
				{
					string tierNames = string.Empty;
					// Lists tier names from 1 up to stackTier + 1, one per line, so stackTier 2
					// gives three lines. Outside stack mode the text is set to empty.
					if (mode == Mode.Stack)
					{
						for (int i = 0; i <= (int)stackTier; i++)
						{
							if (i > 0)
							{
								tierNames += "\n";
							}
							tierNames += Common.TextManager.Singleton.ParseAndFormat("AM_Tier_Name_" + (i + 1));
						}
					}
					_stackInfo.Text = tierNames;
				}
				// The coming-soon state overrides the settings above, so this block must stay
				// after them.
				if (_isComingSoon)
				{
					_iconWidget.Visible = false;
					_border.ImageId = _resFormFolder + _imgBorder[borderSize][_imgBorder[borderSize].Length - 1];
					_count_plank.Visible = false;
					_disable.Visible = false;
					_question.Visible = false;
					_info.Visible = false;
				}
				// The full-info state runs before the action state, because the action state hides
				// the info button and upgrade marks that the full-info state may have shown.
				_updateFullInfoState();
				_updateActionState();
			}
		}

		private void _updateSelectionWidget()
		{
			if (_selector != null)
			{
				_selector.Visible = _bSelected && !_isComingSoon;
			}
		}

		/// <summary>
		/// Reloads the description by its uid to pick up changed upgrades or equipment, then
		/// refreshes the upgrade and morale marks.
		/// </summary>
		public void updateInternalState()
		{
			if (unitDesc != null)
			{
				_loadUnitDescription(unitDesc.uid);
			}
			_updateUpgradeState();
			_updateMoralityState();
		}

        /// <summary>
        /// Shows the morale value and one of four morale icons, with a tooltip giving the bonus or
        /// the time until morale is restored. It is skipped before controls are bound, without a
        /// description, or when the slot is locked.
        /// </summary>
        private void _updateMoralityState()
        {
            if (!_bControlsInited || unitDesc == null || _locked)
            {
                return;
            }
            moralityValue.Visible = true;
            float creatureMoral = _session.playerData.description.listMoralCreatures.getCreatureMoral(unitDesc.uid, (float)_session.playerData.description.impacts.maxMoralAbsModifier);
            moralityValue.Text = TextManager.Singleton.ParseAndFormat("AM_UnitMoralityValue", creatureMoral);
            float minCreatureMoralByTier = BaseCoefficients.getMinCreatureMoralByTier(unitDesc.tier);
            float maxCreatureMoralByTier = BaseCoefficients.getMaxCreatureMoralByTier(unitDesc.tier, (float)_session.playerData.description.impacts.maxMoralAbsModifier);
            moralityMax.Visible = false;
            moralityMin.Visible = false;
            moralityNeg.Visible = false;
            moralityPos.Visible = false;
            moralityMax.Enabled = true;
            moralityMin.Enabled = true;
            moralityNeg.Enabled = true;
            moralityPos.Enabled = true;
            MoralUnitData moralUnitData = _session.playerData.description.listMoralCreatures.findData(unitDesc.uid);
            // Without morale data, timeLeft stays TimeSpan.MinValue, whose Hours part is nonzero,
            // so the hours-and-minutes format is chosen.
            TimeSpan timeLeft = TimeSpan.MinValue;
            if (moralUnitData != null)
            {
                int restoreCreatureMoralPeriodByTier = BaseCoefficients.getRestoreCreatureMoralPeriodByTier(unitTier, (float)_session.playerData.description.impacts.restoreMoralTimeModifier);
                // The difference minus one is cast to int before the multiplication. Example: a
                // maximum of 10, a morale of 4 and a period of 30 give (int)5 * 30 = 150 minutes
                // added to the restore time. timeLeft is that moment minus the current UTC time.
                int minutes = (int)((maxCreatureMoralByTier - moralUnitData.moral) - 1f) * restoreCreatureMoralPeriodByTier;
                timeLeft = TimeManager.getDateTimeFromUnixTime(moralUnitData.restoreTime).AddMinutes(minutes) - DateTime.UtcNow;
            }
            string text = string.Empty;
            // With a zero hours part, the shorter format that takes only minutes is used;
            // otherwise hours and minutes are both passed.
            string t = ((timeLeft.Hours == 0) ? "AM_MoralityToolTipBase1" : "AM_MoralityToolTipBase");
            moralityPos.ToolTip.Text = TextManager.Singleton.GetText(t) + TextManager.Singleton.GetText("AM_MoralityToolTipPos");
            moralityNeg.ToolTip.Text = TextManager.Singleton.GetText(t) + TextManager.Singleton.GetText("AM_MoralityToolTipNeg");
            moralityMin.ToolTip.Text = TextManager.Singleton.GetText(t) + TextManager.Singleton.GetText("AM_MoralityToolTipMin");
            // Checks run in this order, so morale at or below the tier minimum shows the min icon
            // even when it is also not positive. The negative icon covers values above the minimum
            // up to 0, and the positive icon covers values above 0 and below the maximum.
            if (creatureMoral >= maxCreatureMoralByTier)
            {
                moralityMax.Visible = true;
                text = TextManager.Singleton.ParseAndFormat("AM_MoralityToolTipMax", BaseCoefficients.getIncreaseCreatureStackLeadershipMoralByTier(unitDesc.tier) * 100f);
            }
            else if (creatureMoral <= minCreatureMoralByTier)
            {
                moralityMin.Visible = true;
                if (timeLeft.Hours != 0)
                {
                    text = TextManager.Singleton.ParseAndFormat(t, timeLeft.Hours, timeLeft.Minutes) + TextManager.Singleton.ParseAndFormat("AM_MoralityToolTipMin");
                }
                else
                {
                    text = TextManager.Singleton.ParseAndFormat(t, timeLeft.Minutes) + TextManager.Singleton.ParseAndFormat("AM_MoralityToolTipMin");
                }
            }
            else if (creatureMoral <= 0f)
            {
                moralityNeg.Visible = true;
                if (timeLeft.Hours != 0)
                {
                    text = TextManager.Singleton.ParseAndFormat(t, timeLeft.Hours, timeLeft.Minutes) + TextManager.Singleton.ParseAndFormat("AM_MoralityToolTipNeg");
                }
                else
                {
                    text = TextManager.Singleton.ParseAndFormat(t, timeLeft.Minutes) + TextManager.Singleton.ParseAndFormat("AM_MoralityToolTipNeg");
                }
            }
            else
            {
                moralityPos.Visible = true;
                if (timeLeft.Hours != 0)
                {
                    text = TextManager.Singleton.ParseAndFormat(t, timeLeft.Hours, timeLeft.Minutes) + TextManager.Singleton.ParseAndFormat("AM_MoralityToolTipPos", BaseCoefficients.getIncreaseCreatureStackLeadershipMoralByTier(unitDesc.tier) * 100f);
                }
                else
                {
                    text = TextManager.Singleton.ParseAndFormat(t, timeLeft.Minutes) + TextManager.Singleton.ParseAndFormat("AM_MoralityToolTipPos", BaseCoefficients.getIncreaseCreatureStackLeadershipMoralByTier(unitDesc.tier) * 100f);
                }
            }
            if (_moralTooltip != null)
            {
                _moralTooltip.ToolTip.Text = text;
            }
        }

        /// <summary>
        /// Shows the upgrade level mark and, when the next level exists and the player's money
        /// covers its cost, the active highlight. The tooltip describes the next level, or states
        /// that all upgrades are done when no next level is found.
        /// </summary>
        private void _updateUpgradeState()
        {
            if (!_bControlsInited)
            {
                return;
            }
            _upgradeImage.Visible = false;
            _upgradeActive.Visible = false;
            if (unitDesc != null && !_locked && _showUpgrades)
            {
                string text = string.Empty;
                bool enoughGold = false;
                bool hasNextUpgrade = false;
                UpgradeUnitDescription upgrDescByCreatureId = UpgradeUnitManager.getUpgrDescByCreatureId(unitDesc.uid);
                if (upgrDescByCreatureId != null && upgrDescByCreatureId.getUpgradesCount() != 0)
                {
                    // Looks up the level directly after the current one; the extra level check
                    // skips an entry that is not above the current level.
                    UpgradeDescOneLevel upgradeDescByLevel = upgrDescByCreatureId.getUpgradeDescByLevel((int)unitDesc.upgradeLevel + 1);
                    if (upgradeDescByLevel != null)
                    {
                        if (upgradeDescByLevel.level > unitDesc.upgradeLevel)
                        {
                            hasNextUpgrade = true;
                            long money = GameCore.getSession().playerData.description.GetMoney(SharedTypes.MoneyType.Money);
                            if (upgradeDescByLevel.cost <= money)
                            {
                                enoughGold = true;
                            }
                            text = Logic.UpgradeUnitHelper.getTooltipString(upgradeDescByLevel, UpgradeUnitState.Active, unitDesc);
                        }
                    }
                    else
                    {
                        text = Logic.UpgradeUnitHelper.getTooltipString(null, UpgradeUnitState.AllUpgradesComplete, unitDesc);
                    }
                }
                // The mark needs at least one upgrade and no pending action.
                _upgradeImage.Visible = unitDesc.upgradeLevel > 0 && !_needShowAction;
                _upgradeActive.Visible = _upgradeImage.Visible && hasNextUpgrade && enoughGold;
                _upgradeTooltip.Visible = _upgradeImage.Visible;
                _upgradeTooltip.ToolTip.Text = text;
                if (unitDesc.upgradeLevel > 0)
                {
                    // Frames count from zero, so upgrade level 3 shows frame 2.
                    _upgradeImage.ImageFrame = unitDesc.upgradeLevel - 1u;
                }
            }
        }

        /// <summary>
        /// Looks up a child by name and logs an error with TypeName when it is absent; the caller
        /// still receives null.
        /// </summary>
        private Widget _getWidget(string name)
        {
            Widget widget = FindWidget(name);
            if (widget == null)
            {
                _log.ErrorA("Widget {0} not found in {1}", name, TypeName);
            }
            return widget;
        }

		/// <summary>
		/// Plays the click sound, selects the slot, notifies the select callback, and stores the
		/// press position for the drag threshold in MouseDrag.
		/// </summary>
		public override void MouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
		{
			base.MouseButtonDown(theKey, thePos);
			Audio.SoundManager.Singleton.PlaySound("button_click");
			_setSelectionInternal(true);
			_aBeginPos = thePos;
			_updateFullInfoState();
			_updateActionState();
			// While the tutorial runs, dragging starts on the press itself, without the movement
			// threshold.
			if (_ruler != null && TutorialManager.Singleton.Started)
			{
				_ruler.startDragging(this);
			}
		}

		public void OnHideUnitInfo()
		{
			_bSelected = false;
			_updateSelectionWidget();
		}

		public override void MouseButtonClick(KeyCode theKey, Geom2d.Vector thePos, int theClickCount)
		{
			base.MouseButtonClick(theKey, thePos, theClickCount);
			if (clickListener != null)
			{
				clickListener(this, theKey, thePos, theClickCount);
			}
			_updateFullInfoState();
			_updateActionState();
		}

		public override void MouseDrag(Geom2d.Vector thePos)
		{
			base.MouseMove(thePos);
			// Dragging starts once the pointer is more than a quarter of the width away from the
			// press point. Example: a width of 120 gives a threshold of 30.
			if (_ruler != null && (_aBeginPos - thePos).Magnitude() > (float)(Width >> 2))
			{
				_ruler.startDragging(this);
			}
		}

		/// <summary>
		/// Shows the unknown-unit tooltip for a missing or locked unit. Otherwise it updates the
		/// buttons and shows the unit tooltip, unless a drag is running.
		/// </summary>
		public override void MouseEnter()
		{
			base.MouseEnter();
			// Repeated enter events are ignored until MouseLeave clears the flag.
			if (_mouseOverWidget)
			{
				return;
			}
			_mouseOverWidget = true;
			if (_ruler != null)
			{
				_ruler.setMouseOver(this);
			}
			if (unitDesc == null || _locked)
			{
				_showUnknownTooltip();
			}
			else if (_ruler == null || !_ruler.isDragging())
			{
				_updateFullInfoState();
				_updateActionState();
				_showTooltip();
			}
		}

		/// <summary>
		/// Used only when there is no external info widget. A fixed position places the tooltip at
		/// the root's centre plus TooltipPosition: a 1280 by 720 root with offset (10, 0) gives
		/// (650, 360). Otherwise the tooltip is placed at this widget.
		/// </summary>
		private void _showTooltip()
		{
			if (externalInfoWidget == null)
			{
				UnitInfoTooltipForm unitInfoTooltipForm = null;
				if (FixedTooltipPosition)
				{
					Geom2d.Vector vector = new Geom2d.Vector(Root.WorldRect.Width, Root.WorldRect.Height);
					vector.X /= 2;
					vector.Y /= 2;
					vector += TooltipPosition;
					unitInfoTooltipForm = Gui.ToolTip.ForceShow((IToolTipOwner)this, vector, ToolTipName, ToolTipDelay) as UnitInfoTooltipForm;
				}
				else
				{
					unitInfoTooltipForm = Gui.ToolTip.ForceShow((Widget)this, ToolTipName, ToolTipDelay) as UnitInfoTooltipForm;
				}
				unitInfoTooltipForm.setUnitDescription(unitDesc, null, null, _showUpgrades, false, ActionType.None);
			}
		}

		public void showInfo()
		{
			_showInfo(true);
		}

		private void _hideInfo()
		{
			_showInfo(false);
		}

		/// <summary>
		/// The external panel is shown only for a described unit that is not in coming-soon state;
		/// in any other case a show request hides it and clears _bInfoShown.
		/// </summary>
		private void _showInfo(bool bShow)
		{
			if (externalInfoWidget != null)
			{
				externalInfoWidget.Visible = bShow;
				_bInfoShown = bShow;
				if (_bInfoShown)
				{
					if (unitDesc != null && !_isComingSoon)
					{
						externalInfoWidget.setUnitDescription(unitDesc, null, null, _showUpgrades, _showRuleButtons, _locked, CurrentActionType);
					}
					else
					{
						_bInfoShown = false;
						externalInfoWidget.Visible = false;
					}
				}
			}
		}

		/// <summary>
		/// Only store slots show this tooltip; other modes show nothing.
		/// </summary>
		private void _showUnknownTooltip()
		{
			if (mode == Mode.Store)
			{
				ToolTip.TextId = "AM_Unknown_UnitToolTip";
				Gui.ToolTip.ForceShow((Widget)this, "ToolTip2Form", ToolTipDelay);
			}
		}

		public override void MouseLeave()
		{
			// When the widget now under the pointer is a direct child of this one, the leave is
			// ignored, so moving onto an inner button keeps the hover state.
			if (Manager.Singleton.OverWidget == null || Manager.Singleton.OverWidget.Parent == null || !(Manager.Singleton.OverWidget.Parent == this))
			{
				base.MouseLeave();
				if (_ruler != null)
				{
					_ruler.setMouseOver(null);
				}
				_mouseOverWidget = false;
				_updateFullInfoState();
				_updateActionState();
				Gui.ToolTip.Hide("ToolTip2Form");
				Gui.ToolTip.Hide(ToolTipName);
			}
		}

		/// <summary>
		/// Reports the drag result to the ruler with the same drag data: true here on drop, false
		/// in OnDragCancel.
		/// </summary>
		public virtual void OnDragDrop(object theData)
		{
			if (_ruler != null)
			{
				_ruler.onDragResult(this, true, theData);
			}
		}

		public virtual void OnDragCancel(object theData)
		{
			if (_ruler != null)
			{
				_ruler.onDragResult(this, false, theData);
			}
		}

		/// <summary>
		/// An info button click opens the full info form and listens for its deactivation, and an
		/// action button click passes this slot to the ruler's onAction. Leaving any of the three
		/// buttons recomputes the hover flag from the widget under the pointer and hides the
		/// tooltip when that widget is not this one.
		/// </summary>
		public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			if (theButton == _infoButton)
			{
				if (theEvent == ButtonEvent.Click)
				{
					// Hover is cleared first so the info button hides while the form is open.
					_mouseOverWidget = false;
					_updateFullInfoState();
					UnitFullInfoForm unitFullInfoForm = UnitFullInfoForm.Show(unitDesc);
					unitFullInfoForm.Listener = (FormListener)Delegate.Combine(unitFullInfoForm.Listener, new FormListener(_formListener));
					_setSelectionInternal(true);
				}
				else if (theEvent == ButtonEvent.MouseLeave)
				{
					_mouseOverWidget = Manager.Singleton.OverWidget == this;
					if (!_mouseOverWidget)
					{
						Gui.ToolTip.Hide(ToolTipName);
					}
					_updateFullInfoState();
					_updateActionState();
				}
			}
			if (theButton == _actionButton)
			{
				if (theEvent == ButtonEvent.Click)
				{
					if (_ruler != null)
					{
						_ruler.onAction(this);
					}
					_setSelectionInternal(true);
				}
				else if (theEvent == ButtonEvent.MouseLeave)
				{
					_mouseOverWidget = Manager.Singleton.OverWidget == this;
					if (!_mouseOverWidget)
					{
						Gui.ToolTip.Hide(ToolTipName);
					}
					_updateFullInfoState();
					_updateActionState();
				}
			}
			if (theButton == _info && theEvent == ButtonEvent.MouseLeave)
			{
				_mouseOverWidget = Manager.Singleton.OverWidget == this;
				if (!_mouseOverWidget)
				{
					Gui.ToolTip.Hide(ToolTipName);
				}
				_updateFullInfoState();
				_updateActionState();
			}
		}

		private void _setSelectionInternal(bool select)
		{
			Select = select;
			if (selectListener != null)
			{
				selectListener(this, Select);
			}
		}

		/// <summary>
		/// Reacts only to deactivation of the full info form or the upgrade form. It refreshes the
		/// upgrade and morale marks and the external panel, returns focus to the parent, and, under
		/// an army manager root, refreshes all of that form's unit widgets.
		/// </summary>
		public void _formListener(Form theForm, FormEvent theEvent, object theParam)
		{
			if ((!(theForm.GetTypeName() == UnitFullInfoForm.TypeName) && !(theForm.GetTypeName() == "UpgradeCreatureForm")) || theEvent != FormEvent.Deactivate)
			{
				return;
			}
			_updateUpgradeState();
			_updateMoralityState();
			if (externalInfoWidget != null)
			{
				externalInfoWidget.updateUpgradeState();
			}
			Manager.Singleton.SetFocus(Parent);
			ArmyManagerForm armyManagerForm = Root as ArmyManagerForm;
			if (armyManagerForm != null)
			{
				armyManagerForm.updateUnitWidgets();
			}
		}

		/// <summary>
		/// The info button shows only when full info is wanted, a unit with a uid other than
		/// 16777215 is described, the slot is unlocked and hovered, no drag is running and no
		/// tutorial is active. This method also refreshes the upgrade and morale marks.
		/// </summary>
		private void _updateFullInfoState()
		{
			bool showInfo = NeedShowFullInfo && unitDesc != null && unitDesc.uid != 16777215;
			showInfo &= !_locked;
			showInfo &= _mouseOverWidget;
			showInfo &= ((_ruler != null) ? (!_ruler.isDragging()) : true);
			showInfo &= !TutorialManager.Singleton.Started;
			_infoButton.Visible = showInfo;
			_updateUpgradeState();
			_updateMoralityState();
		}

		/// <summary>
		/// The action button needs a Feed or Resurrect action, a described unit with a uid other
		/// than 16777215, an unlocked hovered slot and no running drag, and it shows only when
		/// there is no external info widget.
		/// </summary>
		private void _updateActionState()
		{
			bool showAction = _needShowAction;
			showAction &= unitDesc != null && unitDesc.uid != 16777215;
			showAction &= !_locked;
			showAction &= _mouseOverWidget;
			showAction &= ((_ruler != null) ? (!_ruler.isDragging()) : true);
			_actionButton.ToolTip.Text = ActionToolTip;
			_actionButton.Visible = externalInfoWidget == null && showAction;
			// A shown action hides the info button and upgrade marks even when the action button
			// itself stays hidden because an external panel is present.
			if (showAction)
			{
				_infoButton.Visible = false;
				_upgradeImage.Visible = false;
				_upgradeActive.Visible = false;
			}
		}

		public bool canDrag { get; protected set; }

		/// <summary>
		/// When the garrison icon is shown, a slot whose creature already appears in armySource
		/// cannot be dragged. The icon and unit info are then refreshed so the lock marks and dim
		/// overlay follow the new state.
		/// </summary>
		public void checkCanDrag(List<StackDescription> armySource)
		{
			canDrag = true;
			if (_showGarrisonIcon)
			{
				foreach (StackDescription item in armySource)
				{
					if (item.creature_id == creatureUid)
					{
						canDrag = false;
						break;
					}
				}
			}
			_updateIcon();
			_fillUnitInfo();
		}

		/// <summary>
		/// Lock marks need all three child widgets; without them nothing changes. With the garrison
		/// icon off, all marks hide. Under an army manager root the mark depends on the army type:
		/// the army view shows the garrison icon and the garrison view shows the army icon, each
		/// only when dragging is blocked.
		/// </summary>
		protected void _updateIcon()
		{
			if (_garrisonIconCtrl == null || _armyIconCtrl == null || _lockTooltip == null)
			{
				return;
			}
			if (!_showGarrisonIcon)
			{
				_armyIconCtrl.Visible = false;
				_garrisonIconCtrl.Visible = false;
				_lockTooltip.Visible = false;
				return;
			}
			ArmyManagerForm armyManagerForm = Root as ArmyManagerForm;
			if (armyManagerForm != null)
			{
				switch (armyManagerForm.armyType)
				{
					case ArmyManagerForm.ArmyType.Army:
						_garrisonIconCtrl.Visible = !canDrag;
						_armyIconCtrl.Visible = false;
						_lockTooltip.ToolTip.TextId = "AM_Unit_LockForArmy_Tooltip";
						_lockTooltip.Visible = !canDrag;
						break;
					case ArmyManagerForm.ArmyType.Garrison:
						_garrisonIconCtrl.Visible = false;
						_armyIconCtrl.Visible = !canDrag;
						_lockTooltip.ToolTip.TextId = "AM_Unit_LockForGarrison_Tooltip";
						_lockTooltip.Visible = !canDrag;
						break;
				}
			}
		}

		/// <summary>
		/// The garrison icon is checked first, so Garrison is sent when both icons show.
		/// </summary>
		private void _trySendLockIconType()
		{
			if (onSendLockIconType != null)
			{
				LockIconType arg = LockIconType.None;
				if (_garrisonIconCtrl != null && _garrisonIconCtrl.Visible)
				{
					arg = LockIconType.Garrison;
				}
				else if (_armyIconCtrl != null && _armyIconCtrl.Visible)
				{
					arg = LockIconType.Army;
				}
				onSendLockIconType(arg);
			}
		}

		/// <summary>
		/// Blinks through the child AnimationWidget named blink.
		/// </summary>
		public BlinkStrategy makeDefaultBlinkStrategy()
		{
			return new AnimationBlinkStrategy(this.FindWidget((AnimationWidget w) => w.Name == "blink"));
		}

		/// <summary>
		/// Forwards the tooltip owner's mouse-over query to the widget's own state.
		/// </summary>
		bool IToolTipOwner.IsMouseOver
		{
			get
			{
				return IsMouseOver;
			}
		}
	}
}
