/*
 * Draws a grid of crown cells showing a unit's upgrade progress. setData stores the current
 * upgrade level and the unit's upgrade descriptions, and reads the grid layout and crown image ids
 * from user attributes. Every OnUpdateState discards all children and rebuilds rows × cols cells
 * inside nested sizers. The cells are numbered from 1 in row-major order, and each cell's state
 * comes from its number, the upgrade count and the current level. The finished grid is centred in
 * the widget, and the cells read their images back from this widget's crown image properties.
 */
using System;
using UnityEngine;
using Logic;
using DataStructs;
using DataStructs.UpgradeUnit;

namespace Gui
{
    public class UpgradeCreatureProgressWidget : CustomWidget
    {
        private int _currUpgrLvl = 0;
        private UpgradeUnitDescription _allUpgr = null;

        /// <summary>
        /// Defaults apply only until setData; _getSettings then overwrites all four values with the
        /// user attributes.
        /// </summary>
        private const int _defaultShiftW = 5;
        private const int _defaultShiftH = 5;
        private const int _defaultRows = 1;
        private const int _defaultCols = 1;
        private int _shiftW = _defaultShiftW;
        private int _shiftH = _defaultShiftH;
        private int _rows = _defaultRows;
        private int _cols = _defaultCols;
        public const string shiftWUserAttr = "shiftW";
        public const string shiftHUserAttr = "shiftH";
        public const string colsUserAttr = "cols";
        public const string rowsUserAttr = "rows";
        public const string upgradedImgUserAttr = "crownImageUpgraded";
        public const string lockedImgUserAttr = "crownImageLocked";
        public const string currentImgUserAttr = "crownImageCurrent";
        public const string availableImgUserAttr = "crownImageAvailable";
        
        public new const string TypeName = "UpgradeCreatureProgressWidget";

        public UpgradeCreatureProgressWidget() {
            if ((base.GetType() == typeof(UpgradeCreatureProgressWidget))) {
                this.Reset();
            }
        }

        public string crownImageIdAvailable {
            get;
            private set;
        }

        public string crownImageIdCurrent {
            get;
            private set;
        }

        public string crownImageIdLocked {
            get;
            private set;
        }

        public string crownImageIdUpgraded {
            get;
            private set;
        }

        public override string GetTypeName() {
            return TypeName;
        }

        public void setData(ArmyUnit creatureDesc) {
            _currUpgrLvl = (int)creatureDesc.upgradeLevel;
            _allUpgr = UpgradeUnitManager.getUpgrDescByCreatureId(creatureDesc.uid);
            
            _getSettings();
        }

        private void _getSettings() {
            _cols = GetUserAttributeHelper.getAsInt(this, colsUserAttr);
            _rows = GetUserAttributeHelper.getAsInt(this, rowsUserAttr);
            _shiftH = GetUserAttributeHelper.getAsInt(this, shiftHUserAttr);
            _shiftW = GetUserAttributeHelper.getAsInt(this, shiftWUserAttr);
            crownImageIdAvailable = GetUserAttributeHelper.getAsStr(this, availableImgUserAttr);
            crownImageIdCurrent = GetUserAttributeHelper.getAsStr(this, currentImgUserAttr);
            crownImageIdLocked = GetUserAttributeHelper.getAsStr(this, lockedImgUserAttr);
            crownImageIdUpgraded = GetUserAttributeHelper.getAsStr(this, upgradedImgUserAttr);
        }

        public override void OnUpdateState() {
            base.OnUpdateState();

            RemoveAllChilds();
            // Nothing is drawn when both rows and cols are zero or negative. If only one of them
            // is, the loops still yield no cells.
            if (_rows <= 0 && _cols <= 0) return;

            // _allUpgr is read without a null check, so setData must have run first.
            int count = _allUpgr.getUpgradesCount();

            SizerWidget sizerRows = new SizerWidget(SizerWidget.Type.Vertical);
            int level = 1;
            for(int rowId = 0; rowId < _rows; rowId++) {
                // The row gap goes between rows only, and the column gap between cells only.
                if (rowId != 0)
                    sizerRows.AddSpacer(_shiftH);

                SizerWidget sizerCols = new SizerWidget(SizerWidget.Type.Horizontal);
                sizerRows.AddChild(sizerCols);

                for(int colsId = 0; colsId < _cols; colsId++) {
                    if (colsId != 0) {
                        sizerCols.AddSpacer(_shiftW);
                    }
                    UpgradeCreatureProgressItemWidget w = new UpgradeCreatureProgressItemWidget();
                    sizerCols.AddChild(w);
                    // setData runs before state is assigned, so the parent's image ids are
                    // available when the state change redraws the cell.
                    w.setData(level, null, this);
                    w.state = _getState(level, count, _currUpgrLvl);
                    ++level;
                }
            }

            // The sizer is measured before centring, so its Width and Height are current. For
            // example, a widget 300 wide and a grid 200 wide put the grid at x = 50.
            sizerRows.UpdateSize();
            AddChild(sizerRows);
            sizerRows.Position = new Geom2d.Vector((Width-sizerRows.Width)/2, (Height-sizerRows.Height)/2);
        }

        /// <summary>
        /// Checks run in order, so Lock wins over the others. With 5 upgrades and a current level
        /// of 2, levels 1 and 2 are Upgraded, 3 is Current, 4 and 5 are Available, and 6 onward are
        /// Locked.
        /// </summary>
        UpgradeCreatureProgressItemWidget.State _getState(int lvl, int maxUpgrLvl, int currUpgrLvl) {
            UpgradeCreatureProgressItemWidget.State state = UpgradeCreatureProgressItemWidget.State.Available;
            if (lvl > maxUpgrLvl) {
                state = UpgradeCreatureProgressItemWidget.State.Lock;
            } else if (lvl <= currUpgrLvl) {
                state = UpgradeCreatureProgressItemWidget.State.Upgraded;
            } else if (lvl == currUpgrLvl + 1) {
                state = UpgradeCreatureProgressItemWidget.State.Current;
            }
            return state;
        }
    }
}
