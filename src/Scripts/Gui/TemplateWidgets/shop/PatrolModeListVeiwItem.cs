/*
 * Draws one row of the patrol-mode event log. create builds the row through the factory and stores
 * the init data and the highlight flag. OnAddedToParent connects the hint-area listener, hides
 * every part with _reset and then calls _fill. _fill shows the background and the time, then
 * dispatches on data.itemType to one _fill method. That method casts the data to its matching
 * subclass and turns on only the parts its event uses. The tooltip works only in rows where a fill
 * method makes the hint area mouse-visible.
 */
using System;
using UnityEngine;
using Common;
using Logger = Common.Logger.Logger;
using DataStructs;

namespace Gui
{
	/// <summary>
	/// Класс элемента списка виджета 'PatrolModeList'
	/// </summary>
	public class PatrolModeListVeiwItem : ListViewItemWidget
	{
		// Типы элементов списка
		public enum ItemType
		{
			/// <summary>
			/// Each value selects one _fill method in _fill, and that method expects the matching
			/// init-data subclass.
			/// </summary>
			Start,
			Victory,
			Defeat,
			FoundTreasure,
			FoundMoney,
			FoundCreature,
			FoundItem,
			Finish
		}
		
		// Пути к текструам
		public const string LIGHT_BACKGROUND		= "textures/interface/PatrolMode/line_light";	// Светлый фон
		public const string DARK_BACKGROUND			= "textures/interface/PatrolMode/line_dark";	// Темный фон
		/// <summary>
		/// Outline frames. They surround the long-event icon in defeat and victory rows, and the
		/// win frame also surrounds creature rewards in victory rows.
		/// </summary>
		public const string OUTLINE_WIN				= "textures/interface/PatrolMode/ic_win_frame_30x30";
		public const string OUTLINE_LOOSE			= "textures/interface/PatrolMode/ic_lose_frame_30x30";
		public const string ICON_EXP				= "textures/interface/PatrolMode/ic_experience_30x30";
		public const string ICON_TREASURE			= "textures/interface/PatrolMode/ic_klad_30x30";
		public const string ICON_WIN				= "textures/interface/PatrolMode/ic_win_30x30";
		public const string ICON_LOOSE				= "textures/interface/PatrolMode/ic_lose_30x30";
		public const string ICON_MONEY				= "textures/interface/PatrolMode/ic_money_30x30";
		public const string ICON_PATROLOVER			= "textures/interface/PatrolMode/ic_patrol-over_30x30";
		public const string ICON_CHEST				= "textures/interface/PatrolMode/ic_sunduk_30x30";
		public const string ICON_PRISONER			= "textures/interface/PatrolMode/ic_prisoner_30x30";
		/// <summary>
		/// Prefix joined to a creature's icon name in _fillFoundCreature.
		/// </summary>
		public const string PATH_TO_UNIT_ICON		= "textures/units_avatars/";
		
		public new const string TypeName = "PatrolModeListVeiwItem";
		private static readonly Logger _log = Logger.get(typeof(PatrolModeListVeiwItem));
		[BindWidget("back")]				private ImageWidget _backgroundFrameWidget;			// Фон. Одах из определенных в атласе
		[BindWidget("time")]				private RichTextWidget _timeTextWidget;				// Время события 
		[BindWidget("event_image")]			private ImageWidget _eventImageWidget;				// Пиктограмма, определяющая принадлежность записи к обширному событию
		[BindWidget("long_event_image")]	private ImageWidget _longEventImageWidget;			// Пиктограмма варианта обширного события
		[BindWidget("long_event_outline_image")] 
											private ImageWidget _longEventOutlineImageWidget;	// Контурирующая строка обширного события
		[BindWidget("long_event_text")]		private RichTextWidget _longEventTextWidget;		// Текст обширного события
		[BindWidget("short_event_text")]	private RichTextWidget _shortEventTextWidget;		// Текст кроткого события
		[BindWidget("reward_image")]		private ImageWidget _rewardImageWidget;				// Пиктограмма награды
		[BindWidget("reward_outline_image")]private ImageWidget _rewardOutlineImageWidget;		// Контурирующая строка награды
		[BindWidget("reward_x2")]			private ImageWidget _rewardX2ImageWidget;			// Пиктограмма, указывающая на двойную награду
		[BindWidget("reward_text")]			private RichTextWidget _rewardTextWidget;			// Текст награды
		[BindWidget("tooltip")]				private HintAreaWidget _tooltipWidget;				// Обработка хинтов
		
		/// <summary>
		/// Stored by create and read in OnAddedToParent. If it is null, _fill logs an error and the
		/// row stays fully hidden.
		/// </summary>
		private PatrolMode.ListViewInitData _initData;
		/// <summary>
		/// When true, the row gets LIGHT_BACKGROUND; when false, DARK_BACKGROUND. create always
		/// overwrites it.
		/// </summary>
		private bool _highlight = true;
		
		public PatrolModeListVeiwItem()
		{
			// Reset runs only when the object is exactly this class.
			if(this.GetType() == typeof(PatrolModeListVeiwItem))
				Reset();
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		/// <summary>
		/// The hint-area child receives the mouse events, and this handler passes them on to the
		/// row's own handlers.
		/// </summary>
		public void OnHintAreaEvent(HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3)
		{
			switch (theEvent)
			{
			case HintAreaEvent.MouseEnter:
				// The form name and delay come from the root Form, so every row uses its window's
				// tooltip settings.
				ToolTip.Show(_tooltipWidget, (Root as Form).ToolTipName, (Root as Form).ToolTipDelay);
				MouseEnter();
				break;
				
			case HintAreaEvent.MouseLeave:
				// The tooltip is hidden by the form stored in the hint area's tooltip data.
				ToolTip.Hide(_tooltipWidget.ToolTip.Form);
				MouseLeave();
				break;
				
			case HintAreaEvent.MouseDown:
				// The boxed parameters are unboxed as a KeyCode and a vector. A click also carries
				// an int in the third parameter.
				MouseButtonDown((KeyCode)theParam1, (Geom2d.Vector)theParam2);
				break;
				
			case HintAreaEvent.MouseClick:
				MouseButtonClick((KeyCode)theParam1, (Geom2d.Vector)theParam2, (int)theParam3);
				break;
			}
		}

		/// <summary>
		/// Only stores the values; nothing is drawn until the row is added to a parent.
		/// </summary>
		private void setData(bool highlight, PatrolMode.ListViewInitData data)
		{
			_highlight = highlight;
			_initData = data;
		}
		
		/// <summary>
		/// Создание элемента списка
		/// </summary>
		/// <returns>
		/// Созданный объект
		/// </returns>
		/// <param name='data'>
		/// Данные для инициализации элемента списка
		/// </param>
		public static PatrolModeListVeiwItem create(PatrolMode.ListViewInitData data, bool highlight)
		{
			PatrolModeListVeiwItem retObj = null;
			// If the factory returns some other type, the as cast gives null, and create returns
			// null without setting any data.
			retObj = Factory.Singleton.CreateWidget(PatrolModeListVeiwItem.TypeName) as PatrolModeListVeiwItem;
			if (null != retObj)
				retObj.setData(highlight, data);
			
			return retObj;
		}
		
		/// <summary>
		/// Вызывется при добавлении элемента в список списка
		/// </summary>
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			// The listener is assigned again each time the row is added, replacing any earlier
			// one.
			_tooltipWidget.Listener = OnHintAreaEvent;	//Регистрация обработчика тултипов
			// The hide step must come before the fill step, so a row shows only what its own event
			// sets and keeps its tooltip off unless a fill method turns it on.
			_reset();
			_fill(_initData);
		}
		
		/// <summary>
		/// Очищает все виджеты, подготавливая к последующему использованию
		/// </summary>
		private void _reset()
		{
			_backgroundFrameWidget.Visible = false;
			_timeTextWidget.Visible = false;
			_eventImageWidget.Visible = false;
			_longEventImageWidget.Visible = false;
			_longEventOutlineImageWidget.Visible = false;
			_longEventTextWidget.Visible = false;
			_shortEventTextWidget.Visible = false;
			_rewardImageWidget.Visible = false;
			_rewardOutlineImageWidget.Visible = false;
			_rewardX2ImageWidget.Visible = false;
			_rewardTextWidget.Visible = false;
			// The hint area stays non-interactive until a fill method sets MouseVisible again, so
			// rows without a reward get no tooltip.
			_tooltipWidget.MouseVisible = false;
		}
		
		/// <summary>
		/// Заполнение элемента списка данными из параметеров, в зависимости от типа события
		/// </summary>
		/// <param name='data'>
		/// Данные для инициализации элемента списка
		/// </param>
		private void _fill(PatrolMode.ListViewInitData data)
		{
			if (null == data)
			{
				_log.Error("Not set data for 'PatrolModeListVeiwItem'");
				return;
			}

			// Every non-null data gets a background and a time, even when its itemType is unknown.
			_backgroundFrameWidget.ImageId = _highlight ? PatrolModeListVeiwItem.LIGHT_BACKGROUND : PatrolModeListVeiwItem.DARK_BACKGROUND;
			_backgroundFrameWidget.Visible = true;
			_timeTextWidget.Format(data.timeStr);
			_timeTextWidget.Visible = true;
			// Each case casts with as. If the data is not the matching subclass, the cast gives
			// null and the fill method does nothing, so only the background and time stay visible.
			switch (data.itemType)
			{
			case ItemType.Start:
				_fillStart(data as PatrolMode.StartListViewInitData);
				break;
			case ItemType.Defeat:
				_fillDefeat(data as PatrolMode.DefeatListViewInitData);
				break;
			case ItemType.Finish:
				_fillFinish(data as PatrolMode.FinishListViewInitData);
				break;
			case ItemType.FoundTreasure:
				_fillFoundTreasure(data as PatrolMode.FindTreasureListViewInitData);
				break;
			case ItemType.Victory:
				_fillVictory(data as PatrolMode.VictoryListViewInitData);
				break;
			case ItemType.FoundMoney:
				_fillFoundMoney(data as PatrolMode.FindMoneyListViewInitData);
				break;
			case ItemType.FoundCreature:
				_fillFoundCreature(data as PatrolMode.FindCreatureListViewInitData);
				break;
			case ItemType.FoundItem:
				_fillFoundItem(data as PatrolMode.FindItemListViewInitData);
				break;
			default:
				_log.Error("Unknown value ({0}) for init 'PatrolModeListVeiwItem'", data.itemType);
				break;
			}
		}
		
		/// <summary>
		/// Заполняет элемент данными о начале патруля
		/// </summary>
		/// <param name='data'>
		/// Данные для инициализации элемента списка
		/// </param>
		private void _fillStart(PatrolMode.StartListViewInitData data)
		{
			// A start row has only the patrol icon and a fixed text key.
			if (null != data) {
				_eventImageWidget.ImageId = PatrolModeListVeiwItem.ICON_PATROLOVER;
				_eventImageWidget.Visible = true;
				_shortEventTextWidget.Format("PMP_ListItem_Event_PatrolStart");
				_shortEventTextWidget.Visible = true;
			}
		}
		
		/// <summary>
		/// Заполняет элемент данными о поражении крипов
		/// </summary>
		/// <param name='data'>
		/// Данные для инициализации элемента списка
		/// </param>
		private void _fillDefeat(PatrolMode.DefeatListViewInitData data)
		{
			if (null != data) {
				_eventImageWidget.ImageId = PatrolModeListVeiwItem.ICON_LOOSE;
				_eventImageWidget.Visible = true;
				// The army icon is used directly as the image id. The army name is the format
				// template, and the level is its argument.
				_longEventImageWidget.ImageId = data.armyIcon;
				_longEventImageWidget.Visible = true;
				_longEventOutlineImageWidget.ImageId = PatrolModeListVeiwItem.OUTLINE_LOOSE;
				_longEventOutlineImageWidget.Visible = true;
				_longEventTextWidget.Format(data.armyName, data.armyLevel);
				_longEventTextWidget.Visible = true;
			}
		}

		/// <summary>
		/// Заполняет элемент данными о завершении патруля
		/// </summary>
		/// <param name='data'>
		/// Данные для инициализации элемента списка
		/// </param>
		private void _fillFinish(PatrolMode.FinishListViewInitData data)
		{
			if (null != data) {
				_eventImageWidget.ImageId = PatrolModeListVeiwItem.ICON_PATROLOVER;
				_eventImageWidget.Visible = true;
				_shortEventTextWidget.Format("PMP_ListItem_Event_PatrolFinished");
				_shortEventTextWidget.Visible = true;
				// The reward appears only when money is positive. With money 0 the row shows just
				// the finish text and has no tooltip.
				if (data.money > 0) {
					_rewardImageWidget.ImageId = PatrolModeListVeiwItem.ICON_MONEY;
					_rewardImageWidget.Visible = true;
					_rewardTextWidget.Format("PMP_ListItem_Reward_Money", data.money);
					_rewardTextWidget.Visible = true;
					_tooltipWidget.MouseVisible = true;
					var tpText = string.Empty;
					// A modifier above 1, for example 2, shows the x2 icon and adds the
					// double-reward text to the tooltip. With 1 the tooltip gets an empty string
					// in that slot.
					if (data.rewardModifier > 1) {
						_rewardX2ImageWidget.Visible = true;
						tpText = TextManager.Singleton.ParseAndFormat("PMP_ListItem_Tooltip_Double_Reward");
					}
					_tooltipWidget.ToolTip.Text = TextManager.Singleton.ParseAndFormat("PMP_ListItem_Tooltip_Gold", tpText);
				}
			}
		}
		
		/// <summary>
		/// Заполняет элемент данными о найденному сундуке
		/// </summary>
		/// <param name='data'>
		/// Данные для инициализации элемента списка
		/// </param>
		private void _fillFoundTreasure(PatrolMode.FindTreasureListViewInitData data)
		{
			if (null != data) {
				_eventImageWidget.ImageId = PatrolModeListVeiwItem.ICON_TREASURE;
				_eventImageWidget.Visible = true;
				_shortEventTextWidget.Format("PMP_ListItem_Event_FoundTreasure");
				_shortEventTextWidget.Visible = true;
				// A treasure row always shows the chest as its reward, with no amount.
				_rewardImageWidget.ImageId = PatrolModeListVeiwItem.ICON_CHEST;
				_rewardImageWidget.Visible = true;
				_rewardTextWidget.Format("PMP_ListItem_Reward_Chest");
				_rewardTextWidget.Visible = true;
				_tooltipWidget.MouseVisible = true;
				_tooltipWidget.ToolTip.Text = TextManager.Singleton.ParseAndFormat("PMP_ListItem_Tooltip_Chest");
			}
		}
		
		/// <summary>
		/// Заполняет элемент данными о найденном кладе
		/// </summary>
		/// <param name='data'>
		/// Данные для инициализации элемента списка
		/// </param>
		private void _fillFoundMoney(PatrolMode.FindMoneyListViewInitData data)
		{
			if (null != data) {
				_eventImageWidget.ImageId = PatrolModeListVeiwItem.ICON_MONEY;
				_eventImageWidget.Visible = true;
				_shortEventTextWidget.Format("PMP_ListItem_Event_FoundGold");
				_shortEventTextWidget.Visible = true;
				_rewardImageWidget.ImageId = PatrolModeListVeiwItem.ICON_MONEY;
				_rewardImageWidget.Visible = true;
				// The gold amount comes from rewardDescrParam.
				_rewardTextWidget.Format("PMP_ListItem_Reward_Money", data.rewardDescrParam);
				_rewardTextWidget.Visible = true;
				_tooltipWidget.MouseVisible = true;
				var tpText = string.Empty;
				if (data.rewardModifier > 1) {
					_rewardX2ImageWidget.Visible = true;
					tpText = TextManager.Singleton.ParseAndFormat("PMP_ListItem_Tooltip_Double_Reward");
				}
				_tooltipWidget.ToolTip.Text = TextManager.Singleton.ParseAndFormat("PMP_ListItem_Tooltip_Gold", tpText);
			}
		}
		
		/// <summary>
		/// Заполняет элемент данными о найденном существе
		/// </summary>
		/// <param name='data'>
		/// Данные для инициализации элемента списка
		/// </param>
		private void _fillFoundCreature(PatrolMode.FindCreatureListViewInitData data)
		{
			if (null != data) {
				// The creature is looked up by the id in rewardDescrParam. Its localized name is
				// used in both the reward text and the tooltip, and rewardDescrAddParam is the
				// second reward argument.
				var tpCrInfo = ArmyUnit.getDescByCreatureId(data.rewardDescrParam);
				var tpCrName = TextManager.Singleton.GetText(tpCrInfo.name);
				_eventImageWidget.ImageId = PatrolModeListVeiwItem.ICON_PRISONER;
				_eventImageWidget.Visible = true;
				_shortEventTextWidget.Format("PMP_ListItem_Event_FoundCreature");
				_shortEventTextWidget.Visible = true;
				_rewardImageWidget.ImageId = PatrolModeListVeiwItem.PATH_TO_UNIT_ICON + tpCrInfo.icon;
				_rewardImageWidget.Visible = true;
				_rewardTextWidget.Format("PMP_ListItem_Reward_Creature", tpCrName, data.rewardDescrAddParam);
				_rewardTextWidget.Visible = true;
				_tooltipWidget.MouseVisible = true;
				_tooltipWidget.ToolTip.Text = TextManager.Singleton.ParseAndFormat("PMP_ListItem_Tooltip_Creature", tpCrName);
			}
		}
		
		/// <summary>
		/// Заполняет элемент данными о найденном предмете
		/// </summary>
		/// <param name='data'>
		/// Данные для инициализации элемента списка
		/// </param>
		private void _fillFoundItem(PatrolMode.FindItemListViewInitData data)
		{
			if (null != data) {
				// The item defaults are fetched from the session's item collection by the id in
				// rewardDescrParam.
				var tpIInfo = GameCore.getSession().itemsCollection.getItemDefaults(data.rewardDescrParam);
				var tpItemName = TextManager.Singleton.GetText(tpIInfo.name);
				_eventImageWidget.ImageId = PatrolModeListVeiwItem.ICON_CHEST;
				_eventImageWidget.Visible = true;
				_shortEventTextWidget.Format("PMP_ListItem_Event_FoundItem");
				_shortEventTextWidget.Visible = true;
				// ".png" is stripped and the folder is prefixed, so "items/ring.png" becomes
				// "textures/items/ring".
				_rewardImageWidget.ImageId = "textures/" + tpIInfo.icon.Replace(".png", string.Empty);
				_rewardImageWidget.Visible = true;
				_rewardTextWidget.Format("PMP_ListItem_Reward_Item", tpItemName, data.rewardDescrAddParam);
				_rewardTextWidget.Visible = true;
				_tooltipWidget.MouseVisible = true;
				// The tooltip shows the item's localized description.
				_tooltipWidget.ToolTip.Text = TextManager.Singleton.ParseAndFormat("PMP_ListItem_Tooltip_Item", TextManager.Singleton.GetText(tpIInfo.getDescriptionTag()));
			}
		}

		/// <summary>
		/// Заполняет элемент данными о победоносном завершении монстров
		/// </summary>
		/// <param name='data'>
		/// Данные для инициализации элемента списка
		/// </param>
		private void _fillVictory(PatrolMode.VictoryListViewInitData data)
		{
			if (null != data) {
				_eventImageWidget.ImageId = PatrolModeListVeiwItem.ICON_WIN;
				_eventImageWidget.Visible = true;
				_longEventImageWidget.ImageId = data.armyIcon;
				_longEventImageWidget.Visible = true;
				_longEventOutlineImageWidget.ImageId = PatrolModeListVeiwItem.OUTLINE_WIN;
				_longEventOutlineImageWidget.Visible = true;
				_longEventTextWidget.Format(data.armyName, data.armyLevel);
				_longEventTextWidget.Visible = true;
				// The reward icon id comes straight from the data.
				_rewardImageWidget.ImageId = data.rewardIcon;
				_rewardImageWidget.Visible = true;
				// The win outline frames the reward only when the reward is creatures.
				if (data.isCreatures) {
					_rewardOutlineImageWidget.ImageId = PatrolModeListVeiwItem.OUTLINE_WIN;
					_rewardOutlineImageWidget.Visible = true;
				}
				// rewardDescr is the format template, and rewardDescrParam is its argument.
				_rewardTextWidget.Format(data.rewardDescr, data.rewardDescrParam);
				_rewardTextWidget.Visible = true;
				var paramX2 = string.Empty;
				if (data.rewardModifier > 1) {
					_rewardX2ImageWidget.Visible = true;
					paramX2 = TextManager.Singleton.ParseAndFormat("PMP_ListItem_Tooltip_Double_Reward");
				}
				// The tooltip follows the first true flag in order: isCreatures, then isGold, then
				// isExp.
				var toolTipText = string.Empty;
				if (data.isCreatures) {
					// The creature name goes through the text manager before it is inserted into
					// the unit tooltip.
					var creatureName = TextManager.Singleton.ParseAndFormat(data.creatureName);
					toolTipText = TextManager.Singleton.ParseAndFormat("PMP_ListItem_Tooltip_Unit", creatureName, paramX2);
				} else if (data.isGold) {
					toolTipText = TextManager.Singleton.ParseAndFormat("PMP_ListItem_Tooltip_Gold", paramX2);
				} else if (data.isExp) {
					toolTipText = TextManager.Singleton.ParseAndFormat("PMP_ListItem_Tooltip_Exp", paramX2);
				}
				// If no flag is set, the text stays empty and the hint area stays off, as _reset
				// left it.
				if (!string.IsNullOrEmpty(toolTipText)) {
					_tooltipWidget.MouseVisible = true;
					_tooltipWidget.ToolTip.Text = toolTipText;
				}
			}
		}
	}
}
