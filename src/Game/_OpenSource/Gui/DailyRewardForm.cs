/*
 * Shows the daily king reward: a five-step progress strip, the money for the last day, and the
 * first reward item with its icon and count. Show activates a single static form and passes the
 * KingReward to _initData. _initData stores the reward, fills the widgets through _updateWidget
 * and sends a GetDailyBonus analytics event. _updateWidget does nothing until OnActivate has set
 * _bControlsInited. OnDeactivate clears the static form so the next Show creates a new one.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using Geom2d;
using BattleLogic1;
using Logic;
using SharedTypes;
using Loot;
using RPG;
using Gui;
using Common.Logger;


namespace Gui
{
    public class DailyRewardForm : Form
    {
        public const string TypeName = "DailyRewardForm";
        public const string resItemsFolder = "textures/";


        /// <summary>
        /// Set in OnActivate; until then _updateWidget returns without touching any widget.
        /// </summary>
        private bool _bControlsInited = false;
        private static DailyRewardForm _form = null;
        private LogicSession _session = GameCore.getSession();

        private SharedTypes.KingReward _data = null;

        [BindWidget("gain_text")]
        private RichTextWidget _gain_text;
        [BindWidget("count_text")]
        private RichTextWidget _count_text;
        [BindWidget("no_reward_text")]
        private RichTextWidget _no_reward_text;
        [BindWidget("reward_avatar_box")]
        private ImageWidget _reward_box_widget;
        [BindWidget("reward_avatar_box_button")]
        private ButtonWidget _reward_box_over_button_widget;

        private ItemDesc _item;

        public DailyRewardForm()
        {
            if (GetType() == typeof(DailyRewardForm))
            {
                Reset();
            }
        }
        public override void OnActivate()
        {
            base.OnActivate();
            
            _bControlsInited = true;
        }

        /// <summary>
        /// Обновление + первое связывание контролов
        /// </summary>
        private void _updateWidget()
        {
            if (!_bControlsInited)
                return;
            if (_data == null)
                return;
            _reward_box_over_button_widget.ToolTip.Context = _OnContextParam;
            _reward_box_over_button_widget.ToolTip.TextId = "SH_ItemTooltip";
            // Иконка главного приза
            for (int i = 1; i <= 5; i++)
            {
                // For steps 1 to 5, a box is checked when its step is above rewardLevel, and the
                // box at rewardLevel lends its image to the reward avatar. Example: rewardLevel 3
                // leaves boxes 1 to 3 unchecked, checks 4 and 5, and shows reward_select_3.
                string widgetBoxName = "reward_box_" + i;
                CheckboxWidget widgetBox = FindWidget(widgetBoxName) as CheckboxWidget;
                if (widgetBox != null)
                {
                    widgetBox.Checked = (i > _data.rewardLevel);
                    if (_data.rewardLevel == i && _reward_box_widget != null)
                        _reward_box_widget.Image = widgetBox.Image;
                }
            }
            string widgetSelectName = "reward_select_" + _data.rewardLevel;
            ImageWidget widgetSelect = FindWidget(widgetSelectName) as ImageWidget;
            if (widgetSelect != null)
            {
                widgetSelect.Visible = true;
            }
            // Сумма за последний день
            RichTextWidget moneyWidget = FindWidget("money_reward_text") as RichTextWidget;
            if (moneyWidget != null)
                moneyWidget.Format(_data.moneyReward);
            // Предмет
            if (_gain_text != null)
            {
                // With no reward items, the no-reward text replaces the gain text; otherwise the
                // first item's name and actual count are shown.
                if (_data.rewardItems == null || _data.rewardItems.items == null || _data.rewardItems.items.Count == 0)
                {
                    _gain_text.Visible = false;
                    _no_reward_text.Visible = true;
                }
                else
                {
                    ItemDesc desc = _session.itemsCollection.getItemDefaults(_data.rewardItems.items[0].itemId);
                    if (desc != null)
                    {
                        _gain_text.Visible = true;
                        _no_reward_text.Visible = false;
                        _gain_text.Format(desc.getNameTag(), _getActualCount(desc));

                        if (_count_text != null)
                        {
                            // The separate count label appears only when the first item's count is
                            // above 1.
                            if (_data.rewardItems.items[0].count > 1)
                            {
                                _count_text.Text = _getActualCount(desc).ToString();
                                _count_text.Visible = true;
                            }
                            else
                            {
                                _count_text.Visible = false;
                            }
                        }
                    }
                }
            }
            // картинка hero_davatar_box
			if (_data != null && _data.rewardItems != null && _data.rewardItems.items != null && _data.rewardItems.items.Count > 0)
			{
				// Replaces the image taken from the progress box with the item icon:
				// resItemsFolder plus the icon name cut at its last dot, so "gem.png" becomes
				// "textures/gem". With no reward items, the avatar is hidden.
				_item = _session.itemsCollection.getItemDefaults (_data.rewardItems.items [0].itemId);
				if (_item != null && _reward_box_widget != null)
					_reward_box_widget.ImageId = resItemsFolder + _item.icon.Remove (_item.icon.LastIndexOf ('.'));
			}
			else
			{
                if (_reward_box_widget != null)
                    _reward_box_widget.Visible = false;
			}
        }
        /// <summary>
        /// Внешний показ, если формы нет будет создана, если есть - будет обновлена
        /// </summary>
		internal static DailyRewardForm Show(SharedTypes.KingReward data)
        {
			// When a form already exists, it is closed and Show is called again. That call
			// activates a new form only if _form has been set to null by then, as OnDeactivate
			// does.
			if (_form == null)
			{
				_form = Manager.Singleton.ActivateForm(DailyRewardForm.TypeName) as DailyRewardForm;
				_form._initData(data);
			}
			else
			{
				Close();
				_form = Show(data);
			}

            return _form;
        }
        public static void Close()
        {
            Manager.Singleton.DeactivateForm(_form);
        }

        public static bool Active()
        {
            // True only for an existing form that is visible.
            return _form != null && _form.Visible;
        }

        private static void _Clear()
        {
            _form = null;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            _Clear();
        }

        /// <summary>
        /// вызывается из show
        /// </summary>
        private void _initData(SharedTypes.KingReward data)
        {
            _data = data;
            _updateWidget();

            // Отправка информации в analytics
            StringBuilder dailyBonus = new StringBuilder();
            // Only the first three reward item ids go into the analytics payload; missing slots
            // stay null and the loop below skips them.
            string[] purchaseItemId = new string[3];
            if (_data != null && _data.rewardItems != null && _data.rewardItems.items != null)
            {
                for (int i = 0; i < Math.Min(_data.rewardItems.items.Count, 3); i++)
                {
                    purchaseItemId[i] = _data.rewardItems.items[i].itemId.ToString();
                }
				
                // Builds a small JSON object, such as {"items":["5","9"]} for ids 5 and 9. An
                // empty item list gives {}, and with no rewardItems the string stays empty.
                // hasPrev starts true and means that no comma is needed yet.
                dailyBonus.Append("{");
                if (_data.rewardItems.items.Count > 0)
                {
                    bool hasPrev = true;
                    dailyBonus.AppendFormat("{0}\"items\":[", dailyBonus.Length > 1 ? "," : String.Empty);
                    foreach (string item in purchaseItemId)
                    {
                        if (item != null)
                        {
                            dailyBonus.AppendFormat("{0}\"{1}\"",
                                hasPrev ? String.Empty : ",",
                                item);
                            hasPrev = false;
                        }
                    }
                    dailyBonus.Append("]");
                }
                dailyBonus.Append("}");
            }
            // The event carries a count of "1", the player's level and the JSON payload built
            // above.
            GameCore.getSocialNetworkApi().SendCustomEventStatisticsJS("GetDailyBonus", "Daily Bonus", null, null, "1", _session.playerData.description.level.ToString(), dailyBonus.ToString());
        }
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            switch (theEvent)
            {
                case ButtonEvent.Click:
                    // Every click is reported to statistics with the button name; only closeBtn2
                    // closes the form.
                    Common.Statistics.Statistics.OnDialogEvent(DailyRewardForm.TypeName, null, theButton.Name);
                    if (theButton.Name == "closeBtn2")
                    {
                        Close();
                    }
                    break;
            }
        }
        // Обработка контекста
        private void _OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
            // Fills the reward button's tooltip from _item, the first reward item resolved in
            // _updateWidget.
            Common.ItemTooltipHelper.OnContextParam(_item, null, null, null, true, theName, ref theValue, ref theResult);

        }

        /// <summary>
        /// For crystal items, the count is multiplied by the item's value, so 3 of a pack with
        /// value 50 reads 150. Other items use the raw count, and no data or no items gives 0.
        /// </summary>
        private uint _getActualCount(ItemDesc itemDesc)
        {
            if (_data != null && _data.rewardItems != null && _data.rewardItems.items.Count > 0)
            {
                if (itemDesc.category == ItemDecl.ItemCategories.Crystal)
                {
                    return itemDesc.value * (uint)_data.rewardItems.items[0].count;
                }
                else
                {
                    return (uint)_data.rewardItems.items[0].count;
                }
            }
            return 0;
        }
    }
}
