/*
 * Shows one possible loot entry, either an item or a creature, with its icon and a chance icon.
 * Reward entries also show a count instead of the chance icon. setItem stores the chance, which is
 * mapped at once onto a Chance band using the session's probability thresholds. It then resolves
 * the id to an ItemDesc or an ArmyUnit and calls update. update does nothing until OnAddedToParent
 * sets _lsInitialized, so an entry set before attachment is drawn when the widget is added. Mouse
 * events go to an optional listener, and entering or leaving shows or hides a tooltip, which is
 * prepared differently for rewards and for other entries.
 */
using System;
using System.Collections.Generic;
using Common;
using DataStructs;
using RPG;
using SharedTypes;
using UnityEngine;
using Loot;
using Logic;

namespace Gui
{
	public class LootItemWidget : CustomWidget, IToolTipOwner
	{
		public const string TypeName = "lootItemWidget";
		private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(LootItemWidget));

		/// <summary>
		/// Text keys for the amount suffix: one formats a single count, the other a min–max range.
		/// </summary>
		private static readonly string _amountOfItemsTemplate = "AS_AmountTmpl1";
		private static readonly string _amountOfItemsTemplateRange = "AS_AmountTmpl2";
		private static readonly string _amountTmpl = "AS_Amount";

		private static readonly string _byChanceTemplate = "AS_LootByChance";
		private static readonly string _byWeightTemplate = "AS_LootByWeight";

		private static readonly string _scrollTooltipTemplate = "SH_ScrollTooltip";
		private static readonly string _itemTooltipTemplate = "SH_ItemTooltip";

		/// <summary>
		/// Item icons live under the item folder, creature avatars under the unit folder, and
		/// chance icons under the interface loot folder.
		/// </summary>
		private static readonly string _uiImagesFolder = "textures/interface/loot/";
		private static readonly string _unitImagesFolder = "textures/units_avatars/";
		private static readonly string _itemImagesFolder = "textures/";

		private static readonly string _chanceIconClover = "clover";
		private static readonly string _chanceIconHorseshoe = "horseshoe";

		/// <summary>
		/// The chance icon name is the band prefix plus clover for chance-based entries or
		/// horseshoe for weight-based ones. For example, Chance.High with isByChance gives
		/// "high_chance_clover".
		/// </summary>
		private static readonly Dictionary<Chance, string> _chanceIconPrefixes = new Dictionary<Chance, string>
															{
																{Chance.VeryLow, "very_low_chance_"},
																{Chance.Low, "low_chance_"},
																{Chance.Moderate, "moderate_chance_"},
																{Chance.High, "high_chance_"},
																{Chance.VeryHigh, "very_high_chance_"}
															};

		/// <summary>
		/// Band text keys, passed into the selector tooltip as a format argument.
		/// </summary>
		private static readonly Dictionary<Chance, string> _chanceTemplates = new Dictionary<Chance, string>
														   {
															   {Chance.VeryLow, "AP_VeryLow"},
															   {Chance.Low, "AP_Low"},
															   {Chance.Moderate, "AP_Moderate"},
															   {Chance.High, "AP_High"},
															   {Chance.VeryHigh, "AP_VeryHigh"}
														   };

		protected ToolTipData _toolTip = new ToolTipData();
		public ToolTipData ToolTip { get { return _toolTip; } }

		/// <summary>
		/// Captured once at construction. setItem needs it to be non-null, because the chance
		/// setter reads its base coefficients.
		/// </summary>
		private Logic.LogicSession _session = GameCore.getSession();

		[BindAttribute("tooltip")]
		protected string _toolTipText
		{
			get { return _toolTip.TextId; }
			set { _toolTip.TextId = value; }
		}
		[BindAttribute("tooltip_form")]
		protected string _toolTipName = string.Empty;
		public string ToolTipName
		{
			get { return _toolTipName; }
			set { _toolTipName = value; }
		}
		[BindAttribute("tooltip_delay")]
		protected float _toolTipDelay = 0.5f;
		public float ToolTipDelay
		{
			get { return _toolTipDelay; }
			set { _toolTipDelay = value; }
		}

		//тип вероятности выпадения
		public enum Chance
		{
			VeryLow = 0,
			Low,
			Moderate,
			High,
			VeryHigh
		}

		//количество вещей
		public ulong Count { get; private set; }
		//является наградой
		public bool isReward { get; private set; }
		//является юнитом
		public bool isUnit { get; private set; }
		//тип вероятности
		public Chance chanceType { get; private set; }
		//вероятность
		private float _chance = 0.0f;
		//по вероятности
		public bool isByChance { get; private set; }
		/// <summary>
		/// Only 0 makes the selector tooltip append an amount. It is set only by the
		/// LootTableRecSimple overload of setItem.
		/// </summary>
		private int _scaleType = -1;

		/// <summary>
		/// Each assignment recomputes chanceType from the session thresholds.
		/// </summary>
		public float chance
		{
			get
			{
				return _chance;
			}
			private set
			{
				_chance = value;
				_setChanceType();
			}
		}

		public enum LootItemEvent
		{
			MouseEnter,
			MouseLeave,
			MouseMove,
			MouseDrag,
			MouseDown,
			MouseUp,
			MouseWheel,
			MouseClick
		}

		/// <summary>
		/// The three parameters depend on the event. MouseMove, MouseDrag and MouseUp pass the
		/// position first, and MouseWheel passes the wheel value. MouseDown passes the key and then
		/// the position, MouseClick passes the key, position and click count, and enter and leave
		/// pass nothing.
		/// </summary>
		public delegate void LootItemListener(LootItemWidget theWidget, LootItemEvent theEvent, System.Object theParam1, System.Object theParam2, System.Object theParam3);
		protected LootItemListener _listener;
		public LootItemListener Listener
		{
			get
			{
				return _listener;
			}
			set
			{
				_listener = value;
			}
		}

		/// <summary>
		/// A unit entry never sets _item, so isHasItem is false for creatures.
		/// </summary>
		public uint baseItemId
		{
			get
			{
				return _item != null ? _item.baseItemId : UInt32.MaxValue;
			}
		}
		public bool isHasItem
		{
			get
			{
				return UInt32.MaxValue != this.baseItemId;
			}
		}

		[BindWidget("countBack")] private FillWidget _countBack;
		[BindWidget("lootCount")] private RichTextWidget _counterText;
		[BindWidget("itemImg")] private ImageWidget _itemImage;
		[BindWidget("chanceImg")] private ImageWidget _chanceIcon;

		private ItemDesc _item = null;
		private ArmyUnit _unit = null;
		/// <summary>
		/// Set only by the LootTableRecSimple overload, which feeds the amount text when _scaleType
		/// is 0.
		/// </summary>
		private int _minCount;
		private int _maxCount;
		/// <summary>
		/// Becomes true in OnAddedToParent, after which update is allowed to touch the bound child
		/// widgets.
		/// </summary>
		private bool _lsInitialized = false;
		/// <summary>
		/// Guards _showTooltip against showing twice. _getItemName also clears it when a lookup
		/// fails.
		/// </summary>
		private bool _isMouseOverTooltipOwner = false;
		public bool IsMouseOver { get { return _isMouseOverTooltipOwner; } }

		protected Geom2d.Vector _tooltipPosition = new Geom2d.Vector(0, 0);
		public Geom2d.Vector TooltipPosition { get { return _tooltipPosition; } set { _tooltipPosition = value; } }

		protected bool _fixedTooltipPosition = false;
		public bool FixedTooltipPosition { get { return _fixedTooltipPosition; } set { _fixedTooltipPosition = value; } }

		public LootItemWidget()
			: base()
		{
			if (this.GetType() == typeof(LootItemWidget))
			{
				Reset();
			}
		}

		/// <summary>
		/// The properties are assigned before the lookups, so chanceType is already set. A chance
		/// above 1 is logged as a percentage (1.5 logs 150) but kept. If a creature lookup fails,
		/// the error is logged and the method returns before update. An item id of UInt32.MaxValue
		/// leaves both _item and _unit unchanged.
		/// </summary>
		public void setItem(float chance, UInt32 itemId, bool isUnit, bool isReward, bool _isByChance, UInt64 count)
		{
			this.Count = count;
			this.isByChance = _isByChance;
			this.chance = chance;
			this.isUnit = isUnit;
			this.isReward = isReward;
			if (chance > 1)
			{
				_log.Error("Loot item chance {0} is more than 100%", chance * 100);
			}
			if (isUnit)
			{
				_unit = ArmyUnit.getDescByCreatureId(itemId);
				if (_unit == null)
				{
					_log.Error("Can't get creature by id {0}.", itemId);
					return;
				}
			}
			else if (itemId != UInt32.MaxValue)
			{
				_item = _session.itemsCollection.getItemDefaults(itemId);
				if (_item == null)
				{
					_log.ErrorA("Item id {0} not found", itemId);
				}
			}
			update();
		}

		/// <summary>
		/// Stores the range and scale type, then passes a count of 0, so Count stays 0 and a reward
		/// entry built this way shows no counter.
		/// </summary>
		public void setItem(float chance, LootTableRecSimple item, bool isReward, bool isByChance, int scaleType)
		{
			_maxCount = item.maxCount;
			_minCount = item.minCount;
			_scaleType = scaleType;
			setItem(chance, item.id, item.isUnit, isReward, isByChance, 0);
		}

		private string _getLootImage()
		{
			if (isUnit)
			{
				return _getUnitImage();
			}
			else
			{
				return _getItemImage();
			}
		}

		private string _getItemImage()
		{
			if (_item == null || string.IsNullOrEmpty(_item.icon))
			{
				return string.Empty;
			}
			// The icon is cut at its first '.', so "ring.png" becomes "textures/ring".
			return _itemImagesFolder + _item.icon.Substring(0, _item.icon.IndexOf("."));
		}

		private string _getUnitImage()
		{
			if (_unit == null)
			{
				return string.Empty;
			}
			// Unit icons are appended to the avatar folder as they are, without stripping an
			// extension.
			return _unitImagesFolder + _unit.icon;
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			// The flag is set before update so that data from an earlier setItem call is drawn
			// now.
			_lsInitialized = true;
			update();
		}

		public override void MouseMove(Geom2d.Vector thePos)
		{
			base.MouseMove(thePos);
			if (_listener != null)
			{
				_listener(this, LootItemEvent.MouseMove, thePos, null, null);
			}
		}

		public override void MouseDrag(Geom2d.Vector thePos)
		{
			base.MouseDrag(thePos);
			if (_listener != null)
			{
				_listener(this, LootItemEvent.MouseDrag, thePos, null, null);
			}
		}

		/// <summary>
		/// Press and release are forwarded only when the widget is enabled and hovered; the other
		/// events are always forwarded.
		/// </summary>
		public override void MouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
		{
			base.MouseButtonDown(theKey, thePos);
			if (mWorldEnabled && _listener != null && mIsMouseOver)
			{
				_listener(this, LootItemEvent.MouseDown, theKey, thePos, null);
			}
		}

		public override void MouseButtonUp(KeyCode theKey, Geom2d.Vector thePos)
		{
			base.MouseButtonUp(theKey, thePos);
			if (mWorldEnabled && _listener != null && mIsMouseOver)
			{
				_listener(this, LootItemEvent.MouseUp, thePos, null, null);
			}
		}

		public override void MouseWheel(float theValue)
		{
			base.MouseWheel(theValue);
			if (_listener != null)
			{
				_listener(this, LootItemEvent.MouseWheel, theValue, null, null);
			}
		}

		public override void MouseButtonClick(KeyCode theKey, Geom2d.Vector thePos, int theClickCount)
		{
			base.MouseButtonClick(theKey, thePos, theClickCount);
			if (_listener != null)
			{
				_listener(this, LootItemEvent.MouseClick, theKey, thePos, theClickCount);
			}
		}

		public override void MouseEnter()
		{
			base.MouseEnter();
			if (_listener != null)
			{
				_listener(this, LootItemEvent.MouseEnter, null, null, null);
			}
			// Runs after the listener so that a listener can change tooltip settings before the
			// tooltip is shown.
			_showTooltip();
		}

		public override void MouseLeave()
		{
			base.MouseLeave();
			if (_listener != null)
			{
				_listener(this, LootItemEvent.MouseLeave, null, null, null);
			}
			_hideTooltip();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public void update()
		{
			if (!_lsInitialized)
			{
				return;
			}

			string imageSourceId = _getLootImage();
			// An empty image path hides the item image.
			bool isVisible = !string.IsNullOrEmpty(imageSourceId);
			
			_itemImage.Visible = isVisible;
			_itemImage.ImageId = imageSourceId;

			// Count 1 hides both the counter background and its text, and Count 3 shows "3".
			// Outside rewards, these widgets and the chance icon keep the visibility given by the
			// layout. The chance icon image is updated in both cases.
			if (isReward)
			{
				_chanceIcon.Visible = false;
				_countBack.Visible = Count > 1;
				_counterText.Visible = Count > 1;
				_counterText.Format(Count.ToString());
			}
			_chanceIcon.ImageId =  _uiImagesFolder + _getChanceImageName();
		}

		private void _hideTooltip()
		{
			_isMouseOverTooltipOwner = false;
			Gui.ToolTip.Hide(ToolTipName);
		}

		private void _showTooltip()
		{
			// Returns early while already showing, so repeated enter events do not rebuild the
			// text.
			if (_isMouseOverTooltipOwner)
			{
				return;
			}
			_isMouseOverTooltipOwner = true;
			if (!isReward)
			{
				_prepareArmySelectorTooltip();
			}
			else
			{
				_prepareBattleResultTooltip();
			}
			Gui.ToolTip.Show(this, _toolTipName, _toolTipDelay);
		}

		/// <summary>
		/// Scroll items use the scroll template with the player's upgraded ability when one exists.
		/// If only the base ability or no ability is found, an error is logged, but the tooltip is
		/// still prepared with it. Other items use the item template with no ability. With no
		/// _item, the tooltip keeps its previous content.
		/// </summary>
		private void _prepareBattleResultTooltip()
		{
			if (_item != null)
			{
				string tooltipTemplate;
				if (_item.type == ItemDecl.ItemTypes.Scroll)
				{
					tooltipTemplate = _scrollTooltipTemplate;
					
					AbilityBase abilityDb = AbilityBase.getAbilityById(_item.abilityToCast);
					AbilityBase abilityInstanse = UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(_item.abilityToCast);
					AbilityBase ability = abilityInstanse ?? abilityDb;
					
					if(ability == null || ability == abilityDb)
					{
						_log.Error("Can't get ability instance by id {0}", _item.abilityToCast);
					}
					
					this.ToolTip.Context =
						delegate(string theName, ref string theValue, ref bool theResult)
						{
							ItemTooltipHelper.OnContextParam(_item, ability, null, null, theName, ref theValue, ref theResult);
						};
				}
				else
				{
					tooltipTemplate = _itemTooltipTemplate;
					this.ToolTip.Context =
						delegate(string theName, ref string theValue, ref bool theResult)
						{
							ItemTooltipHelper.OnContextParam(_item, null, null, null, theName, ref theValue, ref theResult);
						};
				}
				this.ToolTip.TextId = tooltipTemplate;
			}
		}

		//то что показываем при наведении мыши на вещь/юнита на форме выбора войска
		private void _prepareArmySelectorTooltip()
		{
			// Chance-based entries format the name, the chance icon name and the band key.
			// Weight-based entries leave out the icon name.
			_toolTip.Text = isByChance ?
								TextManager.Singleton.ParseAndFormat(_byChanceTemplate, _getItemName(), _getChanceImageName(), _getChanceTemplate()) :
								TextManager.Singleton.ParseAndFormat(_byWeightTemplate, _getItemName(), _getChanceTemplate());

			// With min 2 and max 5, the range template is appended; with both equal to 3, the
			// single-count template is used.
			if (_scaleType == 0)
			{
				_toolTip.Text += _minCount != _maxCount ?
								 TextManager.Singleton.ParseAndFormat(_amountOfItemsTemplateRange, _amountTmpl, _minCount, _maxCount) :
								 TextManager.Singleton.ParseAndFormat(_amountOfItemsTemplate, _amountTmpl, _minCount);
			}
		}

		/// <summary>
		/// For units, the name comes from the "unit_name" context parameter. For scrolls, the
		/// ability starts as the base template and is replaced by the upgraded instance when the
		/// player's upgrade list is available and yields one. A failed lookup logs an error and
		/// clears _isMouseOverTooltipOwner, so the next MouseEnter builds the tooltip again. The
		/// result is empty when no unit or item is set, or when the handler leaves the key
		/// unprocessed.
		/// </summary>
		private string _getItemName()
		{
			string itemName = string.Empty;

			if (isUnit)
			{
				if (_unit != null)
				{
					bool processed = false;
					Helper.GetUnitContextParam(_unit, "unit_name", ref itemName, ref processed);
					if (!processed)
					{
						return string.Empty;
					}
				}
			}
			else if (_item != null)
			{
				AbilityBase ability = null;
				if (_item.type == ItemDecl.ItemTypes.Scroll)
				{
					ability = AbilityBase.getAbilityById(_item.abilityToCast);

					if (ability == null)
					{
						_log.Error("Can't get ability template by id={0}.", _item.abilityToCast);
						_isMouseOverTooltipOwner = false;
					}
					
					if (_session != null && _session.playerData != null &&
						_session.playerData.description != null && _session.playerData.description.listUpgradeSpells != null)
					{
						uint upgrage_level, upgrage_pwr;
						var instance = UpgradeSpellManager.getInstanceAbilityByUpgradeData(_item.abilityToCast,
							_session.playerData.description.listUpgradeSpells, out upgrage_level, out upgrage_pwr,
							uint.MaxValue);
						if (instance != null)
						{
							ability = instance;
						}
						else
						{
							_log.Error("Can't get instance spell by ability id={0}.", _item.abilityToCast);
							_isMouseOverTooltipOwner = false;
						}
					}
				}

				bool processed = false;
				ItemTooltipHelper.OnContextParam(_item, ability, null, null, "item_name", ref itemName, ref processed);
				if (!processed)
				{
					return string.Empty;
				}
			}

			return itemName;
		}

		//установка типа вероятности
		void _setChanceType()
		{
			// Picks the first band, from VeryLow upward, whose threshold is at least chance, so a
			// chance equal to a threshold falls into the lower band. If chance exceeds
			// veryHighProbability, no branch matches and chanceType keeps its previous value,
			// which is VeryLow on a new widget.
			if (chance <= _session.baseCoefficients.veryLowProbability)
			{
				chanceType = Chance.VeryLow;
			}
			else if (chance <= _session.baseCoefficients.lowProbability)
			{
				chanceType = Chance.Low;
			}
			else if (chance <= _session.baseCoefficients.moderateProbability)
			{
				chanceType = Chance.Moderate;
			}
			else if (chance <= _session.baseCoefficients.highProbability)
			{
				chanceType = Chance.High;
			}
			else if (chance <= _session.baseCoefficients.veryHighProbability)
			{
				chanceType = Chance.VeryHigh;
			}
		}

		private string _getChanceImageName()
		{
			string prefix = string.Empty;
			_chanceIconPrefixes.TryGetValue(chanceType, out prefix);
			return prefix + (isByChance ? _chanceIconClover : _chanceIconHorseshoe);
		}

		private string _getChanceTemplate()
		{
			string template = string.Empty;
			_chanceTemplates.TryGetValue(chanceType, out template);
			return template;
		}

		/// <summary>
		/// Calls ItemTooltipHelper with the two middle context arguments set to null, the same call
		/// shape used by the instance tooltips in this class.
		/// </summary>
		internal static void _onContextParam(ItemDesc itemDesc, AbilityBase ability, string theName, ref string theValue, ref bool theResult)
		{
			ItemTooltipHelper.OnContextParam(itemDesc, ability, null, null, theName, ref theValue, ref theResult);
		}
	}
}
