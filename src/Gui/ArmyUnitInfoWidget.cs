/*
 * Shows one army unit's details: ability and feature icons, upgrade level, effects currently on
 * the unit, and buttons to buy, upgrade, resurrect or feed it; a separate bobbing arrow image
 * widget follows. setUnitDescription must run first, because it stores the unit, action mode and
 * lock flag that later refreshes read, and it fills all panels. While attached to a parent, the
 * widget follows session events, so prices, abilities and upgrades are redrawn when hero data or
 * trade state change. Clicks start upgrade forms, army-form actions or shop trade tasks, and their
 * results return through waitForTradeResult and _formListener.
 */
using System.Collections.Generic;
using System;
using Common;
using UnityEngine;
using Logic;
using DataStructs;
using DataStructs.UpgradeUnit;
using Loot;
using Gui;
using Common;
using Common.Logger;
using Battle1;
using Battle;


namespace Gui
{
    public class ArmyUnitInfoWidget : CustomWidget
    {
        public const string TypeName = "ArmyUnitInfoWidget";

        public override string GetTypeName()
        {
            return TypeName;
        }

        private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof (ArmyUnitInfoWidget));

        /// <summary>
        /// The session is read once at construction and may be null, in which case no session
        /// events are subscribed.
        /// </summary>
        private Logic.LogicSession _session = GameCore.getSession();

        public ArmyUnitInfoWidget()
        {
            if (GetType() == typeof (ArmyUnitInfoWidget))
                Reset();
            onVisibleEvent = null;
        }

        /// <summary>
        /// Unit currently shown; set by setUnitDescription and replaced by updateUpgradeState with
        /// a freshly built description.
        /// </summary>
        private DataStructs.ArmyUnit _unitDesc = null;
        public DataStructs.ArmyUnit unitDescription
        {
            get { return _unitDesc; }
        }

        /// <summary>
        /// Battle stack for the unit, possibly null; OnContextParam tells the unit parameter lookup
        /// whether it is null.
        /// </summary>
        private UnitStack _unitStack = null;

        /// <summary>
        /// Ability at index 0 of the unit, used by OnContextParam as the second source for text
        /// parameters; it stays null until setUnitDescription reaches it.
        /// </summary>
        private RPG.AbilityBase _defaultAbility = null;

        [Gui.BindWidget("back")]
        private FrameWidget _backFrame;

        [Gui.BindWidget("back_fill")]
        private FillWidget _backFill;

        [Gui.BindWidget("abilities_panel")]
        private Widget _abilitiesPanel;

        [Gui.BindWidget("features_panel")]
        private Widget _featuresPanel;

        [Gui.BindWidget("affects_panel")]
        private Widget _affectsPanel;
        [Gui.BindWidget("affects_label")]
        private Widget _affectsLabel;
        [Gui.BindWidget("affects_positive")]
        private Widget _affectsPositivePanel;
        [Gui.BindWidget("affects_negative")]
        private Widget _affectsNegativePanel;
        [Gui.BindWidget("affects_positive_image")]
        private ImageWidget _affectsPositiveImage;
        [Gui.BindWidget("affects_negative_image")]
        private ImageWidget _affectsNegativeImage;

        private const String _remainingTemplateCounter = "RemainingCount";
        
        [Gui.BindWidget("upgrades_panel")]
        private Widget _upgradesPanel;

        [Gui.BindWidget("upgrades_levels")]
        private RichTextWidget _upgradesLevels;

        [Gui.BindWidget("rule_buttons")]
        private Widget _rule_buttons = null;

        [Gui.BindWidget("btnBuy")]
        private ButtonComplexWidget _btnBuy = null;
        [Gui.BindWidget("btnBuy_plug")]
        private ImageWidget _btnBuy_plugImage = null;

        [Gui.BindWidget("btnUpgrade")]
        private ButtonWidget _btnUpgrade = null;
        public IBlinker upgradeBlinker { get { return _btnUpgrade; } }

        [Gui.BindWidget("dis_upg_label")]
        private RichTextWidget _disableUpgradeTxt = null;

        [Gui.BindWidget("btnUpgradeEffect")]
        private MaterialDrawerWidget _btnUpgradeEffect;

        [Gui.BindWidget("btnResurrect")]
        private ButtonWidget _btnResurrect = null;
        public IBlinker resurrectBlinker { get { return _btnResurrect; } }

        [Gui.BindWidget("btnFeed")]
        private ButtonWidget _btnFeed = null;
        public IBlinker feedBlinker { get { return _btnFeed; } }

        /// <summary>
        /// Selects which action buttons appear: Feed and Resurrect modes turn off buying, the
        /// upgrade button and the sale mark, and show their own buttons instead.
        /// </summary>
        public StoreUnitWidget.ActionType CurrentActionType { get; private set; }

        [Gui.BindWidget("sale_gizmo")]
        protected ImageWidget _saleGizmo;

        [Gui.BindWidget("critTooltipHint")]
        private HintAreaWidget _critTooltipHint = null;

        /// <summary>
        /// Hides the base Visible. Hiding stops the upgrade glow and clears _effectVisible so the
        /// next _updateUpgradeEffect can restart it, and onVisibleEvent is raised on every set,
        /// whether shown or hidden.
        /// </summary>
        public new bool Visible
        {
            get { return base.Visible; }
            set
            {
                base.Visible = value;
                if (!value)
                {
                    if (null != _btnUpgradeEffect)
                    {
                        _effectVisible = false;
                        _btnUpgradeEffect.StopAnimation(true);
                    }
                }
                if (null != onVisibleEvent)
                    onVisibleEvent(value);
            }
        }
        public Action<bool> onVisibleEvent { get; set; }

        /// <summary>
        /// _ugradesShowned and _affectedAbilitiesShowned make each optional panel's height be added
        /// only once per instance, and _ruleButtonsShowned makes the fill resize only once, so
        /// repeated setUnitDescription calls do not keep growing the layout.
        /// </summary>
        private bool _ugradesShowned = false;
        private bool _affectedAbilitiesShowned = false;
        private bool _ruleButtonsShowned = false;
        /// <summary>
        /// _isLocked disables upgrading and is passed to the shop item; _canBuy is recomputed by
        /// _setItemPrice; _effectVisible records whether the glow animation is running.
        /// </summary>
        private bool _isLocked = false;
        private bool _canBuy = false;
        private bool _effectVisible = false;

        /// <summary>
        /// The handlers subscribed here are removed in OnRemovedFromParent, so a detached widget
        /// stops reacting to session events.
        /// </summary>
        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            if (_session != null)
            {
                _session.heroDescUpdated += _onUpdateHeroDescription;
                _session.updatingGuiState += _setItemPrice;
                _session.tradeOperationResultSet += waitForTradeResult;
            }
        }

        public override void OnRemovedFromParent()
        {
            base.OnRemovedFromParent();
            if (_session != null)
            {
                _session.heroDescUpdated -= _onUpdateHeroDescription;
                _session.updatingGuiState -= _setItemPrice;
                _session.tradeOperationResultSet -= waitForTradeResult;
            }
        }

        /// <summary>
        /// Shows either the buy button or its placeholder image; the button content is enabled only
        /// while buying is allowed and the session is not still waiting for a trade result.
        /// </summary>
        public void updateTradeState()
        {
            if (_session == null || _btnBuy == null)
                return;

            _btnBuy.Visible = _canBuy;
            _btnBuy_plugImage.Visible = !_canBuy;
            ArmyUnitInfoBuyButtonContentWidget btn = _btnBuy.internalWidget as ArmyUnitInfoBuyButtonContentWidget;
            if (null != btn)    btn.setEnable(_canBuy && _session.waitingForTradeOperationResult == false);
            else                return;
        }

        /// <summary>
        /// Panels are cleared and the mode, lock flag and unit are stored before the guard, so
        /// invalid data leaves the panels empty. Price, resurrection and feed buttons are set
        /// before the default ability is checked. Example: with rule buttons hidden and an upgrades
        /// panel 40 high, the first call with showUpgrades grows the widget, frame and fill by 40,
        /// and later calls do not. With rule buttons shown, the fill is fitted inside the frame
        /// once instead: frame height 300 and fill Y 4 give a fill height of 292.
        /// </summary>
        internal void setUnitDescription(DataStructs.ArmyUnit unitDesc, Units.AffectedAbilities data, Battle.UnitStack unitStack, bool showUpgrades, bool showRuleButtons, bool isLocked, StoreUnitWidget.ActionType actionType)
        {

            _critTooltipHint.ToolTip.Context = UpgradeUnitHelper.resolveMaxCritContext;

            _abilitiesPanel.RemoveAllChilds();
            _featuresPanel.RemoveAllChilds();
            _affectsPositivePanel.RemoveAllChilds();
            _affectsNegativePanel.RemoveAllChilds();

            _rule_buttons.Visible = showRuleButtons;
            _isLocked = isLocked;
            CurrentActionType = actionType;

            _unitStack = unitStack;
            _unitDesc = unitDesc;

            if (_unitDesc == null || _unitDesc.abilities == null || _unitDesc.abilities.Count == 0)
            {
                _log.ErrorA("Empty unit data");
                return;
            }

            _setItemPrice();
            _setResurrection();
            _setFeeds();

            _defaultAbility = _unitDesc.getInstanceAbilityByIndex(0);
            if (_defaultAbility == null)
            {
                _log.ErrorA("Empty default ability data");
                return;
            }

            _fillAbilities();

            if (showUpgrades)
            {
                if (!_ugradesShowned)
                {
                    _ugradesShowned = true;

                    if (!showRuleButtons)
                    {
                        int height = _upgradesPanel.Height;

                        Height += height;
                        _backFrame.Height += height;
                        _backFill.Height += height;
                    }
                }
                _upgradesPanel.Visible = true;
                _fillUpgrades();
            }

            // The affects panel is shown and filled only when at least one effect is present.
            if (data != null && data.getCountAffected() > 0)
            {
                if (!_affectedAbilitiesShowned)
                {
                    _affectedAbilitiesShowned = true;

                    if (!showRuleButtons)
                    {
                        int height = _affectsPanel.Height;

                        Height += height;
                        _backFrame.Height += height;
                        _backFill.Height += height;
                    }
                }
                _affectsPanel.Visible = true;
                _fillAffectedAbilities(data);
            }

            if (showRuleButtons)
            {
                if (!_ruleButtonsShowned)
                {
                    _ruleButtonsShowned = true;
                    _backFill.Height = _backFrame.Height - (2 * _backFill.Y);
                }
            }

            setNeedUpdateContent();
            _updateUpgradeEffect();
        }

        /// <summary>
        /// The upgrade glow runs only while this widget, the rule buttons and the upgrade button
        /// are visible, the button is enabled and no tutorial has started. _effectVisible keeps a
        /// running animation from being restarted on every call.
        /// </summary>
        private void _updateUpgradeEffect()
        {
            if (Visible && _rule_buttons.Visible && _btnUpgrade.Visible && _btnUpgrade.Enabled && !TutorialManager.Singleton.Started)
            {
                if (!_effectVisible)
                {
                    _btnUpgradeEffect.StopAnimation(true);
                    _btnUpgradeEffect.StartAnimation(100);
                    _effectVisible = true;
                }
            }
            else
            {
                _btnUpgradeEffect.StopAnimation(true);
                _effectVisible = false;
            }
        }

        /// <summary>
        /// The resurrect button shows only in Resurrect mode, and its label gets the unit's
        /// resurrection cost only when that cost is above zero.
        /// </summary>
        private void _setResurrection()
        {
            if (_unitDesc == null)
                return;

            _btnResurrect.Visible = CurrentActionType == StoreUnitWidget.ActionType.Resurrect;
            Units.UnitTir tier = _unitDesc.tier;
            uint resurrectCost = _unitDesc.resurrectCost;
            if (resurrectCost > 0)
                _btnResurrect.Format("AM_ResurrectMoney", resurrectCost);
        }

        /// <summary>
        /// Feed cost comes from the base coefficients for the unit's tier; a zero cost leaves the
        /// button label unformatted.
        /// </summary>
        private void _setFeeds()
        {
            if (_unitDesc == null)
                return;

            _btnFeed.Visible = CurrentActionType == StoreUnitWidget.ActionType.Feed;
            uint feedCost = (uint)BaseCoefficients.getFeedCreatureMoralCostByTier(_unitDesc.tier);
            if (feedCost > 0)
                _btnFeed.Format("AM_FeedMoney", feedCost);
        }

        /// <summary>
        /// Collects every RichTextWidget under this widget (the predicate accepts all) into a list,
        /// invalidates each one's text, then invalidates the widget itself.
        /// </summary>
        private void setNeedUpdateContent()
        {
            List<RichTextWidget> textWidgets = new List<RichTextWidget>(this.FindWidgets<RichTextWidget>(w => true));
            foreach (RichTextWidget w in textWidgets)
                w.InvalidateText();
            this.Invalidate();
        }

        /// <summary>
        /// Raised by the session when hero data changes; it is ignored while hidden or when no unit
        /// is set. A locked unit becomes unlocked once the player's store check for its uid returns
        /// true. Then price, icons, upgrades and the resurrect and feed buttons are redone;
        /// affected effects are not redrawn here.
        /// </summary>
        private void _onUpdateHeroDescription()
        {
            if (!Visible || _unitDesc == null)
                return;

            if (_isLocked && _unitDesc != null
                && _session.playerData.description != null
                && _session.playerData.description.unitsStore != null)
            {
                uint count;
                _isLocked = !_session.playerData.description.unitsStore.getCreatureCountWithCheck(_unitDesc.uid, out count);
            }

            _setItemPrice();
            _fillAbilities();
            _fillUpgrades();
            _setResurrection();
            _setFeeds();
        }

        /// <summary>
        /// _canBuy is cleared first, so any early exit leaves buying off. The creature's lot is
        /// looked up for the player's level and last pay time, along with the crystal resurrection
        /// lot for the unit's tier. Buying needs a lot available outside the shop and a mode other
        /// than Feed or Resurrect, and the sale mark also needs a discount. Example: an available
        /// lot in Resurrect mode still initialises the content with both lots, but _canBuy stays
        /// false and the content is hidden.
        /// </summary>
        private void _setItemPrice()
        {
            _canBuy = false;

            if (_btnBuy == null)
                return;

            if (_unitDesc == null)
                return;

            var complex = _btnBuy.internalWidget as ArmyUnitInfoBuyButtonContentWidget;
            if (complex == null)
            {
                _btnBuy.Enabled = false;
                return;
            }

            if (null != _saleGizmo)
                _saleGizmo.Visible = false;

            if (_session != null
                && _session.playerData != null
                && _session.playerData.itemsForCredits != null
                && _session.playerData.itemsForCredits.isEmpty() == false)
            {
                SharedTypes.ItemForCredits2 itemForCredits = _session.playerData.itemsForCredits.getCreatureCorrespondedItemForClients(_unitDesc.uid,
                    _session.playerData.description.level, _session.playerData.description.payLastUnixTime);

                uint crystalUnitId = _session.baseCoefficients.getCrystalResurrectItem(_unitDesc.tier);
                SharedTypes.ItemForCredits2 forResurrect = _session.playerData.itemsForCredits.getLotDataByItemId(crystalUnitId,
                   _session.playerData.description.level, _session.playerData.description.payLastUnixTime);

                if (itemForCredits != null)
                {
                    _canBuy = itemForCredits.availableOutsideShop
                                && CurrentActionType != StoreUnitWidget.ActionType.Feed
                                && CurrentActionType != StoreUnitWidget.ActionType.Resurrect;

                    complex.initShopItem(itemForCredits, forResurrect, 1, _isLocked, CurrentActionType);
                    if (null != _saleGizmo)
                        _saleGizmo.Visible = CurrentActionType != StoreUnitWidget.ActionType.Feed
                                         && CurrentActionType != StoreUnitWidget.ActionType.Resurrect
                                         && _canBuy && Logic.ShopHelper.haveDiscount(itemForCredits);
                }
            }

            complex.Visible = _canBuy;

            updateTradeState();
        }

        /// <summary>
        /// Upgrading is enabled only for unlocked units. A unit with no upgrade description counts
        /// as having zero upgrades, and the level label is formatted with the current and total
        /// levels, e.g. 2 and 5.
        /// </summary>
        private void _fillUpgrades()
        {
            if (_unitDesc == null || _upgradesLevels == null)
                return;

            _btnUpgrade.Enabled = _isLocked == false;

            
            UpgradeUnitDescription upgUnitDesc = UpgradeUnitManager.getUpgrDescByCreatureId(_unitDesc.uid);

            int totalUpgradesCount = (upgUnitDesc == null) ? 0 : upgUnitDesc.getUpgradesCount();
            
            int unitUpgradeLevel = (int)_unitDesc.upgradeLevel;
            _upgradesLevels.Format(unitUpgradeLevel, totalUpgradesCount);

            _setUpgradeBtnRuler(upgUnitDesc, totalUpgradesCount);
        }

        /// <summary>
        /// _fillUpgrades passes a total of zero whenever uud is null, so the totalUpgradesCount
        /// &gt; 0 check below also guards the use of uud. Outside Feed and Resurrect modes, the
        /// button shows only below the top level; otherwise the disabled text appears, e.g. level 5
        /// of 5 shows the max text and 0 upgrades shows the none text. The tooltip describes
        /// level+1 (level 3 for a unit at 2) when that level exists; otherwise it shows the
        /// all-complete text. Locked units get an empty tooltip.
        /// </summary>
        private void _setUpgradeBtnRuler(UpgradeUnitDescription uud, int totalUpgradesCount)
        {
            _btnUpgrade.Visible = CurrentActionType != StoreUnitWidget.ActionType.Feed &&
                                  CurrentActionType != StoreUnitWidget.ActionType.Resurrect &&
                                  _unitDesc.upgradeLevel < totalUpgradesCount
                                  && totalUpgradesCount > 0;

            _disableUpgradeTxt.Visible = CurrentActionType != StoreUnitWidget.ActionType.Feed 
                && CurrentActionType != StoreUnitWidget.ActionType.Resurrect &&
                                         _btnUpgrade.Visible == false;
            //show string in _disableUpgradeTxt
            if (totalUpgradesCount == 0)
            {
                _disableUpgradeTxt.Format("UUF_NoneUpgradeText");
            }
            else if (_unitDesc.upgradeLevel == totalUpgradesCount)
            {
                _disableUpgradeTxt.Format("UUF_MaxUpgradeText");
            }

            string tooltipString = string.Empty;

            if (_isLocked == false && totalUpgradesCount > 0)
            {
                UpgradeDescOneLevel uudLevel = uud.getUpgradeDescByLevel((int)_unitDesc.upgradeLevel + 1);
                if (uudLevel != null)
                {
                    if (uudLevel.level > _unitDesc.upgradeLevel)
                        tooltipString = UpgradeUnitHelper.getTooltipString(uudLevel, UpgradeUnitState.Active, _unitDesc);
                }
                else
                {
                    tooltipString = UpgradeUnitHelper.getTooltipString(null, UpgradeUnitState.AllUpgradesComplete, _unitDesc);
                }
            }

            _btnUpgrade.ToolTip.Text = tooltipString;

            Invalidate();
        }

        /// <summary>
        /// Abilities are walked from last to first: active ones go to the abilities panel, passive
        /// ones to the features panel, and anything else is skipped. Each gets a square icon and
        /// hint area as tall as its panel, placed right to left with 2 units between. The counters
        /// start at -1, so the first item of each panel gets index 0. Example: panel width 200 and
        /// height 30 give x = 170, 138 and 106 for indexes 0, 1 and 2, so the list's last ability
        /// sits rightmost.
        /// </summary>
        private void _fillAbilities()
        {
            int rightFromImageSpace = 2;

            int imageCoord;
            int imageItemSize = 0;
            int itemIndex = 0;

            int abilitiesCount = -1;
            int featuresCount = -1;

            _abilitiesPanel.RemoveAllChilds();
            _featuresPanel.RemoveAllChilds();

            Widget owner = null;
            for (int i = _unitDesc.abilities.Count - 1; i >= 0; --i)
            {
                RPG.AbilityBase abilityInst = _unitDesc.getInstanceAbilityByIndex(i);

                if (UnitFullInfoForm._canShowActiveAbility(abilityInst))
                {
                    owner = _abilitiesPanel;
                    imageItemSize = _abilitiesPanel.Height;
                    abilitiesCount += 1;
                    itemIndex = abilitiesCount;
                }
                else if (UnitFullInfoForm._canShowPassiveAbility(abilityInst))
                {
                    owner = _featuresPanel;
                    imageItemSize = _featuresPanel.Height;
                    featuresCount += 1;
                    itemIndex = featuresCount;
                }
                else
                {
                    continue;
                }

                ImageWidget abilityImageWidget = new ImageWidget();
                abilityImageWidget.Height = imageItemSize;
                abilityImageWidget.Width = imageItemSize;
                owner.AddChild(abilityImageWidget);

                HintAreaWidget tip = new HintAreaWidget();
                tip.Height = imageItemSize;
                tip.Width = imageItemSize;
                owner.AddChild(tip);

                imageCoord = owner.Width - ((itemIndex + 1) * imageItemSize + (itemIndex) * rightFromImageSpace);
                abilityImageWidget.Position = new Geom2d.Vector(imageCoord, 0);
                tip.Position = new Geom2d.Vector(imageCoord, 0);


                // Fallback icon used when the ability is null or has no icon path.
                string iconImage = "textures/abilities/invalidicon";

                if (abilityInst != null)
                {
                    // Active abilities pick the normal or limited-shot template depending on
                    // whether shots are unlimited; passive ones use the passive template.
                    tip.ToolTip.TextId = abilityInst.isActive ? (abilityInst.isUnlimitedShotCount 
                        ? UnitFullInfoForm.abilityNormalTemplate : UnitFullInfoForm.abilityNormalLimitedShotTemplate
                        ) : UnitFullInfoForm.abilityPassiveTemplate;

                    // The tooltip's parameters are resolved through a DigitsFormat that wraps the
                    // ability context's callback.
                    AbilityButtonContext context = new AbilityButtonContext();
                    context.ability = abilityInst;
                    DigitsFormat formatContext = new DigitsFormat(context.OnContextParam);
                    tip.ToolTip.Context = formatContext.OnContextParam;

                    if (!string.IsNullOrEmpty(abilityInst.iconPath))
                        iconImage = abilityInst.iconPath;
                }

                abilityImageWidget.ImageId = iconImage;
            }
        }

        /// <summary>
        /// The first pass counts positive and negative effects. The larger count, clamped to 4..7,
        /// sets the number of slots in each row: 2 gives 4, 6 gives 6, and 9 gives 7. Both rows get
        /// that many placeholder squares, right to left, and the label is hidden when a row holds 5
        /// or more. The second pass counts each row's index down from maxCount, so with 4 slots the
        /// first positive effect takes slot 3 (leftmost) and the next one takes slot 2. Effects
        /// with remain above 1 get a count label.
        /// </summary>
        private void _fillAffectedAbilities(Units.AffectedAbilities data)
        {
            if(data == null)
                return;

            int aPositiveIndex = 0;
            int aNegativeIndex = 0;

            const int maxDoubleLineCount = 5;
            const int minEnumeratedCount = 4;
            const int maxEnumeratedCount = 7;

            data.enumAll_readonly(be => {
                if (be.ability.isPositive)
                    aPositiveIndex++;
                else
                    aNegativeIndex++;
            });

            int maxIndex = Math.Max(aPositiveIndex, aNegativeIndex);
            int maxCount = maxIndex <= minEnumeratedCount
                    ? minEnumeratedCount
                    : maxIndex > maxEnumeratedCount ? maxEnumeratedCount : maxIndex;

            if (maxIndex >= maxDoubleLineCount)
                _affectsLabel.Visible = false;

            int delta = 2;

            for (int i = 0; i < maxCount; i++)
            {
                FillWidget w = new FillWidget();
                w.Height = _affectsPositivePanel.Height;
                w.Width = w.Height;
                w.Color = Common.Convert.ToColor("AA333333");
                w.Position = new Geom2d.Vector(_affectsPositivePanel.Width - ((i + 1) * w.Width + i * delta), 0);
                _affectsPositivePanel.AddChild(w);

                w = new FillWidget();
                w.Height = _affectsNegativePanel.Height;
                w.Width = w.Height;
                w.Color = Common.Convert.ToColor("AA333333");
                w.Position = new Geom2d.Vector(_affectsNegativePanel.Width - ((i + 1) * w.Width + i * delta), 0);
                _affectsNegativePanel.AddChild(w);
            }

            aNegativeIndex = aPositiveIndex = maxCount;

            int imageCoord = 0;
            data.enumAll_readonly(be => {

                RPG.AbilityBase abilityData = be.ability;
                Widget owner;

                if (abilityData.isPositive)
                {
                    owner = _affectsPositivePanel;
                    aPositiveIndex--;
                    imageCoord = aPositiveIndex;
                }
                else
                {
                    owner = _affectsNegativePanel;
                    aNegativeIndex--;
                    imageCoord = aNegativeIndex;
                }


                ImageWidget image = new ImageWidget();
                image.Height = owner.Height;
                image.Width = image.Height;
                image.Position = new Geom2d.Vector(owner.Width - ((imageCoord + 1) * image.Width + imageCoord * delta), 0);
                image.ImageId = abilityData.iconPath;

                RichTextWidget counter = new RichTextWidget();
                counter.TextId = _remainingTemplateCounter;
                counter.FontId = string.Empty;
                counter.Format(be.remain > 1 ? be.remain.ToString() : string.Empty);
                counter.Position = new Geom2d.Vector(0, 0);
                // The label is measured at the origin, then moved so its right and bottom edges
                // match the icon's.
                counter.Size = counter.GetActualSize(999);
                counter.Position = new Geom2d.Vector(image.Width - counter.Width, image.Height - counter.Height);

                image.AddChild(counter);

                owner.AddChild(image);
            });

            // When rows are shorter than the maximum, both marker images move just left of the
            // slots, with a 5-unit gap. Example: panel width 300, height 20, 4 slots and marker
            // width 16 give x = 300 - (80 + 6 + 21) = 193.
            if (maxCount < maxEnumeratedCount)
            {
                int x = _affectsPositivePanel.Width - (maxCount * _affectsPositivePanel.Height + (maxCount - 1) * delta + (_affectsPositiveImage.Width + 5));
                _affectsPositiveImage.Position = new Geom2d.Vector(x, _affectsNegativeImage.Position.Y);

                x = _affectsNegativePanel.Width - (maxCount * _affectsPositivePanel.Height + (maxCount - 1) * delta + (_affectsNegativeImage.Width + 5));
                _affectsNegativeImage.Position = new Geom2d.Vector(x, _affectsNegativeImage.Position.Y);
            }
        }

        /// <summary>
        /// A name that is already resolved is left alone. Otherwise unit parameters are tried
        /// first, with a flag that is true when there is no battle stack, and then the default
        /// ability's parameters. If neither matches, theResult is still set true, which ends the
        /// lookup for that name. Nothing happens until both the unit and the default ability are
        /// set.
        /// </summary>
        public void OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
            if (_unitDesc == null || _defaultAbility == null)
                return;

            if (theResult)
                return;

            Helper.GetUnitContextParam(_unitDesc, theName, ref theValue, ref theResult, (null == _unitStack), _unitStack, false);

            if (theResult)
                return;

            Helper.GetAbilityContextParam(_defaultAbility, theName, ref theValue, ref theResult);

            if (theResult)
                return;

            theResult = true;
        }

        /// <summary>
        /// Only clicks are handled. Upgrade opens the upgrade form unless an upgrade operation is
        /// pending, and listens for the form to close. Resurrect and feed go to the army form with
        /// this unit's uid. Buy needs _canBuy and the expected content widget. In Resurrect mode it
        /// buys the content's resurrection lot; otherwise it queues a shop trade task for the
        /// creature lot.
        /// </summary>
        public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            if (theEvent == ButtonEvent.Click)
            {
                if (theButton == _btnUpgrade)
                {
                    if (UpgradeCreatureForm.waitCompleteUpgradeOperation == false)
                    {
                        UpgradeCreatureForm form = UpgradeCreatureForm.show();
                        if (form != null)
                        {
                            form.init(_unitDesc);
                            form.Listener += _formListener;
                        }
                    }
                }
                else if (theButton == _btnResurrect)
                {
                    Goto.GotoManager.instance.onClickResurrectUnitButton();
                    ArmyManagerForm.tryResurrectFromSklep(_unitDesc.uid);
                }
                else if (theButton == _btnFeed)
                {
                    ArmyManagerForm.tryFeed(_unitDesc.uid);
                }
                else if (theButton == _btnBuy)
                {
                    if (_canBuy == false)
                        return;

                    var btn = _btnBuy.internalWidget as ArmyUnitInfoBuyButtonContentWidget;
                    if (btn == null)
                        return;

                    if (_session != null)
                    {
                        SharedTypes.ItemForCredits2 shopItem = btn.shopItem;
                        ItemDesc itemDesc = _session.itemsConstructor.getBaseItemDesc(shopItem.itemId);

                        if (itemDesc != null)
                        {
                            if (CurrentActionType == StoreUnitWidget.ActionType.Resurrect)
                            {
                                SharedTypes.ItemForCredits2 resurrectItem = btn.resurrectItem;
                                if (resurrectItem != null)
                                {
                                    ItemDesc itemDescRes = _session.itemsConstructor.getBaseItemDesc(resurrectItem.itemId);
                                    _tryBuyResurrect(resurrectItem, itemDescRes, _unitDesc.uid);
                                }
                            }
                            else
                            {
                                SimpleItemMallTradeTask tradeTask = new SimpleItemMallTradeTask();
                                GameCore.getSession().addTask(tradeTask);
                                tradeTask.itemDesc = itemDesc;
                                tradeTask.shopItem = shopItem;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues the resurrection purchase and sets needUpdateResurrection, so waitForTradeResult
        /// completes the resurrection for creatureId after a successful trade.
        /// </summary>
        private void _tryBuyResurrect(SharedTypes.ItemForCredits2 shopItem, ItemDesc itemDesc, uint creatureId)
        {
            RessurectionTradeTask tradeTask = new RessurectionTradeTask();
            GameCore.getSession().addTask(tradeTask);
            tradeTask.itemDesc = itemDesc;
            tradeTask.shopItem = shopItem;
            this.needUpdateResurrection = true;
            tradeTask.creatureId = creatureId;
        }

        private bool needUpdateResurrection = false;

        /// <summary>
        /// Raised by the session with each trade result. Only a successful result with a pending
        /// resurrection clears the flag and asks the root army form to resurrect the shown unit; a
        /// failed result leaves the flag as it was.
        /// </summary>
        public void waitForTradeResult(bool result)
        {
            if (result && needUpdateResurrection)
            {
                needUpdateResurrection = false;
                if (_unitDesc != null)
                {
                    var armyForm = this.Root as ArmyManagerForm;
                    if (armyForm != null)
                        armyForm._internalResurrectFromSklepAfterBuy(_unitDesc.uid);
                }
            }
        }

        /// <summary>
        /// When the upgrade form deactivates, the upgrade state is rebuilt, focus returns to the
        /// parent, and the root army form refreshes all its unit widgets.
        /// </summary>
        public void _formListener(Form theForm, FormEvent theEvent, object theParam)
        {
            if (theForm.GetTypeName() == "UpgradeCreatureForm" && theEvent == FormEvent.Deactivate)
            {
                updateUpgradeState();
                Manager.Singleton.SetFocus(this.Parent);

                var armyForm = this.Root as ArmyManagerForm;
                if (armyForm != null)
                    armyForm.updateUnitWidgets();
            }
        }

        /// <summary>
        /// Rebuilds the unit description from the player's upgrade list and equipment and replaces
        /// _unitDesc with it, then redraws icons, upgrades, texts and the glow. If no description
        /// is found, the error is logged and the old description is kept.
        /// </summary>
        public void updateUpgradeState()
        {
            if (_unitDesc == null)
                return;

            uint uid = _unitDesc.uid;
            SharedTypes.UpgradeUnitDataList listUpgradesUnit = GameCore.getSession().playerData.description.listUpgradeCreatures;

            ArmyUnit armyUnitUp = UpgradeUnitManager.getInstanceDescription(uid, listUpgradesUnit,
                GameCore.getSession().playerData.description.equipment);
            if (armyUnitUp == null)
            {
                _log.ErrorA("Army description id {0} not found", uid);
                return;
            }
            _unitDesc = armyUnitUp;
            _fillAbilities();
            _fillUpgrades();
            setNeedUpdateContent();
            _updateUpgradeEffect();
        }
    }

    /// <summary>
    /// An image that is mirrored according to its direction and oscillates diagonally around the
    /// position last assigned to it.
    /// </summary>
    public class ArrowWidget : ImageWidget
    {
        public const string TypeName = "arrow";

        public override string GetTypeName()
        {
            return TypeName;
        }

        public enum ArrowWidgetDirections
        {
            top_left,
            top_right,
            bottom_right,
            bottom_left
        }

        /// <summary>
        /// mTime is the phase within one period, in the units of the update delta; mStartPosition
        /// is the anchor that the oscillation offset is added to.
        /// </summary>
        protected ArrowWidgetDirections mDirection;
        protected float mTime = 0.0f;
        [BindAttribute("period")]
        private float _period = 1;
        [BindAttribute("amplitude")]
        private float _amplitude = 1;
        protected Geom2d.Vector mStartPosition = Geom2d.Vector.Empty;

        public ArrowWidget()
        {
            if (GetType() == typeof (ArrowWidget))
                Reset();
        }

        /// <summary>
        /// The Rect, Position, X and Y setters also record the anchor. OnUpdate writes
        /// base.Position directly, so the animated offset never replaces the anchor.
        /// </summary>
        public override Geom2d.Rect Rect
        {
            set { mStartPosition = value.Position; base.Rect = value; }
            get { return base.Rect; }
        }

        public override Geom2d.Vector Position
        {
            set { mStartPosition = value; base.Position = value; }
            get { return base.Position; }
        }

        public override int X
        {
            set { mStartPosition.X = value; base.X = value; }
            get { return base.X; }
        }

        public override int Y
        {
            set { mStartPosition.Y = value; base.Y = value; }
            get { return base.Y; }
        }

        public ArrowWidgetDirections Direction
        {
            set { mDirection = value; Invalidate(); }
            get { return mDirection; }
        }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            ArrowWidget aWidget = theWidget as ArrowWidget;
            if (aWidget != null)
            {
                _period = aWidget._period;
                _amplitude = aWidget._amplitude;
                mDirection = aWidget.mDirection;
                mTime = aWidget.mTime;
            }

            return this;
        }

        public override void Reset()
        {
            _period = 1.0f;
            _amplitude = 1.0f;
            mDirection = ArrowWidgetDirections.top_left;
            mTime = 0.0f;
            mStartPosition = Geom2d.Vector.Empty;
            base.Reset();
        }

        public override Widget Clone()
        {
            return new ArrowWidget().Copy(this);
        }

        /// <summary>
        /// Mirrors the drawn image by moving its rect origin to the opposite edge and negating the
        /// size: top_right flips horizontally, bottom_left vertically, and bottom_right both. For
        /// example, X 10 with width 20 becomes X 30 with width -20. Nothing changes when the image
        /// is invalid.
        /// </summary>
        public override void OnUpdateState()
        {
            base.OnUpdateState();
            if (mImage.IsValid)
                switch (mDirection)
                {
                    case ArrowWidgetDirections.top_left: break;
                    case ArrowWidgetDirections.top_right: { mImageRect.X += mImageRect.Width; mImageRect.Width *= -1; break; }
                    case ArrowWidgetDirections.bottom_right:
                        {
                            mImageRect.X += mImageRect.Width; mImageRect.Width *= -1;
                            mImageRect.Y += mImageRect.Height; mImageRect.Height *= -1;
                            break;
                        }
                    case ArrowWidgetDirections.bottom_left: { mImageRect.Y += mImageRect.Height; mImageRect.Height *= -1; break; }
                }
        }

        /// <summary>
        /// Skipped while not visible in the world or when amplitude is zero. The phase wraps into
        /// the period, so with period 1, 2.3 becomes 0.3. The offset amplitude*(1+sin) runs from 0
        /// to twice the amplitude (amplitude 5 at a quarter period gives 10) and is applied to both
        /// axes, with signs chosen by the direction.
        /// </summary>
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            if (!WorldVisible || _amplitude == 0.0f) return;

            mTime += theDelta;
            if (mTime > _period) mTime -= (int)(mTime / _period) * _period;
            int value = (int)(_amplitude * (1 + Mathf.Sin(Mathf.PI * 2 * mTime / _period)));

            Geom2d.Vector shift = Geom2d.Vector.Empty;
            switch (mDirection)
            {
                case ArrowWidgetDirections.top_left: shift.Set(value, value); break;
                case ArrowWidgetDirections.top_right: shift.Set(-value, value); break;
                case ArrowWidgetDirections.bottom_right: shift.Set(-value, -value); break;
                case ArrowWidgetDirections.bottom_left: shift.Set(value, -value); break;
            }
            base.Position = mStartPosition + shift;
        }
    }
}
