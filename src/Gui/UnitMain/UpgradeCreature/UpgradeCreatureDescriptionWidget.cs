/*
 * Lists what the next upgrade level of an army unit will change, as a vertically scrollable column
 * of icon-and-text rows. setData stores the unit and reads layout settings from user attributes.
 * Each OnUpdateState then clears the panel and rebuilds it from the upgrade description for the
 * next level. It adds rows for parameter changes first and then for ability changes. A column
 * taller than the panel gets a scroll range; a shorter one is centred vertically. A particle
 * effect can be started and stopped independently, and effectIsPlayng stops it from being started
 * or stopped twice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Logic;
using DataStructs;
using DataStructs.UpgradeUnit;
using RPG;
using Geom2d;
using Common;
using Common.Logger;

namespace Gui
{
    public class UpgradeCreatureDescriptionWidget : CustomWidget
    {
        private static Logger _log = Logger.get(typeof(UpgradeCreatureDescriptionWidget));
        
        [BindWidget("effect")]
        protected ParticleEmitterWidget _effectWidget;
        [BindWidget("data_panel")]
        protected PanelWidget _dataPlanel;
        [BindWidget("panel_scroll")]
        protected ScrollBarWidget _scroll;

        private ArmyUnit _creatureDesc = null;

        /// <summary>
        /// User attribute names read in setData: icon size, horizontal gap between icon and text,
        /// and vertical gap between rows.
        /// </summary>
        private const string _itemSizeImageUserAttr = "item_size_image";
        private const string _itemShiftWUserAttr = "item_shift_w";
        private const string _itemShiftHUserAttr = "item_shift_h";
        private int _itemShiftW = 0;
        private int _itemShiftH = 0;
        private Geom2d.Size _itemSizeImage = Geom2d.Size.Empty;
        public new const string TypeName = "UpgradeCreatureDescriptionWidget";

        public UpgradeCreatureDescriptionWidget() {
            effectIsPlayng = false;
            if ((base.GetType() == typeof(UpgradeCreatureDescriptionWidget))) {
                this.Reset();
            }
        }

        public bool effectIsPlayng {
            get;
            private set;
        }

        public override void OnAddedToParent() {
            base.OnAddedToParent();
            // Any effect is released when the widget is attached; effectIsPlayng stays false from
            // the constructor.
            _effectWidget.ReleaseEffect();
        }

        public override string GetTypeName() {
            return TypeName;
        }

        public void playEffect() {
            if ((_effectWidget != null) && !effectIsPlayng) {
                effectIsPlayng = true;
                _effectWidget.StartEffect();
            }
        }

        /// <summary>
        /// A forced stop releases the effect outright; a normal stop calls StopEffect instead.
        /// Either way the flag is cleared, so playEffect can start it again.
        /// </summary>
        public void stopEffect(bool force) {
            if ((_effectWidget != null) && effectIsPlayng) {
                effectIsPlayng = false;
                if (force)
                    _effectWidget.ReleaseEffect();
                else
                    _effectWidget.StopEffect();
            }
        }

        public void setData(ArmyUnit creatureDesc) {
            _creatureDesc = creatureDesc;

            // Layout settings are reread on every setData call and used by _addItem for every row
            // built afterwards.
            _itemSizeImage = GetUserAttributeHelper.getAsSize(this, _itemSizeImageUserAttr);
            _itemShiftW = GetUserAttributeHelper.getAsInt(this, _itemShiftWUserAttr);
            _itemShiftH = GetUserAttributeHelper.getAsInt(this, _itemShiftHUserAttr);
        }

        public override void OnUpdateState() {
            base.OnUpdateState();
            if ((_creatureDesc == null) || (_dataPlanel == null) || (_scroll == null))
                return;

            // The panel is emptied before anything is checked, so a unit at maximum level, or one
            // with no description, ends with an empty panel.
            _dataPlanel.RemoveAllChilds();

            int currLevel = (int)_creatureDesc.upgradeLevel;

            UpgradeUnitDescription upgrDesc = UpgradeUnitManager.getUpgrDescByCreatureId(_creatureDesc.uid);
            if (upgrDesc != null) {
                int countUpgrLevel = upgrDesc.getUpgradesCount();

                // Only a level beyond the current one is described. For example, with 5 upgrade
                // levels and a current level of 2, level 3 is shown; at level 5 nothing is added.
                if (currLevel < countUpgrLevel) {
                    int currLevelIn2 = currLevel + 1;
                    UpgradeDescOneLevel rec = upgrDesc.getUpgradeDescByLevel(currLevelIn2);
                    if (rec == null) {
                        _log.Error("UpgradeCreatureDescriptionWidget.OnUpdateState(): not found 'upgrade description' for creatureId={0} upgradeLevel={1}", _creatureDesc.uid, currLevelIn2); 
                        return;
                    }
                    _createDesc(rec, _creatureDesc);
                }
            }
        }

        /// <summary>
        /// pos.Y accumulates the column height as rows are added. first suppresses the gap before
        /// the top row, and every row is centred horizontally on the panel's midpoint.
        /// </summary>
        private void _createDesc(UpgradeDescOneLevel upgradeDesc, ArmyUnit creatureDesc) {
            int center = _dataPlanel.Width/2;
            Geom2d.Vector pos = new Geom2d.Vector(0, 0);
            bool first = true;
            if (upgradeDesc.listParams != null) {
                upgradeDesc.listParams.ForEach(delegate(UpgradeDescOneLevel.Pair d) {
                    string name;
                    string txt = UpgradeUnitHelper.getUnitParamDesc(d, out name);
                    // Parameter rows pass the parameter name as the row's image id and use a tag
                    // tooltip, with no ability attached.
                    _addItem(ref pos, ref first, name, txt, center, UpgradeUnitHelper.getTagParamTooltip(d.prm), null);
                });
            }

            if (upgradeDesc.listAbilityUpgrades != null) {
                upgradeDesc.listAbilityUpgrades.ForEach(delegate(UpgradeDescOneLevel.UpgrAbil d) {
                    AbilityBase parentAbil = null;
                    AbilityBase abil = null;
                    // Only the parent ability is used afterwards: it supplies the name, the icon
                    // and the tooltip ability. If it is not found, the name and icon are empty
                    // strings.
                    creatureDesc.getInstanceAbilityByIdEx(d.abilityId, out parentAbil, out abil);

                    string abilName = (parentAbil == null) ? String.Empty : parentAbil.getNameTag();
                    string imageId = (parentAbil == null) ? String.Empty : parentAbil.iconPath;
                    
                    // Each upgraded ability value becomes one text line, formatted from the
                    // ability name plus the sign, value and name supplied by the helper. A null
                    // list adds no rows.
                    List<string> listTxt = UpgradeUnitHelper.getUpgrAbilParamDesc(d,
                        ((sign, value, name) => TextManager.Singleton.ParseAndFormat("UU_AbilityUpgradeDescr", abilName, sign, value, name)));
                    if (listTxt != null) {
                        listTxt.ForEach(delegate(string txt) {
                            _addItem(ref pos, ref first, imageId, txt, center, String.Empty, parentAbil);
                        });
                    }
                });
            }

            // The scroll range covers the full column height only when the rows overflow the
            // panel, and the scroll position is reset to the top.
            if (pos.Y > _dataPlanel.Height) {
                _scroll.SetRange(0, pos.Y);
                _scroll.SetPos(0);
            }
            else {
                _scroll.SetRange(0, 0);
                // Free space is split evenly above and below. For example, a panel 200 high
                // holding rows 120 high shifts every child down by 40.
                int delta = (_dataPlanel.Height - pos.Y)/2;
                _dataPlanel.ForEachChild(false, (w) => {
                    Geom2d.Vector p = w.Position;
                    p.Y += delta;
                    w.Position = p;
                });
            }
        }

        void _addItem(ref Geom2d.Vector pos, ref bool first, string imageId, string text, int center, string tooltipTxt, AbilityBase abil) {
            if (first) {
                first = false;
            }
            else {
                // The configured vertical gap goes between rows, never above the first one.
                pos.Y += _itemShiftH;
            }

            UpgradeCreatureDescriptionItemWidget item = new UpgradeCreatureDescriptionItemWidget();
            // The item is added to the panel before setData, so its bound widgets exist when it is
            // filled.
            _dataPlanel.AddChild(item);
            item.setData(imageId, text, _itemSizeImage, _itemShiftW, tooltipTxt, abil);
            // The row is centred on the midpoint. For example, a centre of 150 and a row 100 wide
            // give X = 100.
            pos.X = center - (item.Width/2);
            item.Position = pos;
            pos.Y += item.Height;
        }
    }
}
