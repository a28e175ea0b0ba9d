/*
 * Stacks one BonusInfoRowWidget per RowType vertically and routes each added rune, buff, item or
 * raw entry to the matching row through _getRow. The first _getRow call reads the rows_align,
 * shiftW and shiftH user attributes and captures an anchor point from the current position.
 * OnUpdateState stacks the rows with a shiftH gap and sizes the widget to the widest row. With
 * right alignment it also right-aligns the shorter rows and moves the widget so its right edge
 * stays on the anchor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Gui;

namespace Gui
{
    public class BonusInfoWidget : CustomWidget
    {
        public const string TypeName = "bonus_info_widget";

        public enum RowType
        {
            Eqip = 0,
            Buff,
            Rune,
        }
        private enum RowsAlign
        {
            left = 0,
            right,
        }

        public BonusInfoWidget()
        {
            if (GetType() == typeof(BonusInfoWidget))
            {
                Reset();
            }
        }

        private const string _rowsAlignAttrName = "rows_align";
        private const string _shiftWAttrName = "shiftW";
        private const string _shiftHAttrName = "shiftH";
        /// <summary>
        /// The anchor captured on first row creation: the position, plus the width when rows are
        /// right-aligned.
        /// </summary>
        private Geom2d.Vector _keyPoint = new Geom2d.Vector();
        /// <summary>
        /// Stays null until the first add; _getRow uses that null to know attributes have not been
        /// loaded yet.
        /// </summary>
        private List<BonusInfoRowWidget> _rows;
        /// <summary>
        /// Copied into each new row as its horizontal item gap; rows created before a later
        /// attribute load keep the old value.
        /// </summary>
        private int _shiftW = 0;
        /// <summary>
        /// The vertical gap between rows, added only between rows and never above the first.
        /// </summary>
        private int _shiftH = 0;
        private RowsAlign _rowsAlign = RowsAlign.left;

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(BonusInfoWidget));

        public override string GetTypeName()
        {
            return TypeName;
        }

        public void addRune(BattleLogic1.RuneAction runeData, bool withEffect)
        {
            BonusInfoRowWidget row = _getRow(RowType.Rune);
            row.addRune(runeData, withEffect);
            Invalidate();
            UpdateState();
        }

        public void addBuff(SharedTypes.GlobalImpacts.GlobalImpactDescription impact)
        {
            BonusInfoRowWidget row = _getRow(RowType.Buff);
            row.addBuff(impact);
            Invalidate();
            UpdateState();
        }

        public void addEquip(Loot.ItemDesc itemDesc)
        {
            BonusInfoRowWidget row = _getRow(RowType.Eqip);
            row.addEquip(itemDesc);
            Invalidate();
            UpdateState();
        }

        /// <summary>
        /// The caller picks the row, so raw entries can go into any of the three rows.
        /// </summary>
        public void addRawData(RowType rowType, string imageId, string tooltipTextId)
        {
            BonusInfoRowWidget row = _getRow(rowType);
            row.addRawData(imageId, tooltipTextId);
            Invalidate();
            UpdateState();
        }

        public override void OnUpdateState()
        {
            if (null != _rows)
            {
                int posY = 0, maxW = 0;
                _rows.ForEach(delegate(BonusInfoRowWidget widget)
                {
                    // Example: two rows of height 40 with shiftH 5 get Y positions 0 and 45, and a
                    // total height of 85.
                    if (posY > 0)
                    {
                        posY += _shiftH;
                    }
                    widget.Position = new Geom2d.Vector(0, posY);
                    posY += widget.Height;

                    maxW = Math.Max(widget.Width, maxW);
                });
                Size = new Geom2d.Size(maxW, posY);
                if (RowsAlign.right == _rowsAlign)
                {
                    _rows.ForEach(delegate(BonusInfoRowWidget widget)
                    {
                        // Example: with maxW 100, a row 60 wide moves to X 40 so its right edge
                        // lines up with the widest row.
                        if (widget.Width < maxW)
                        {
                            widget.Position = new Geom2d.Vector(maxW - widget.Width, widget.Position.Y);
                        }
                    });
                    // Keeps the right edge on the anchor. Example: anchor X 300 and maxW 100 place
                    // the widget at X 200.
                    Position = new Geom2d.Vector(_keyPoint.X - maxW, _keyPoint.y);
                }
            }

            base.OnUpdateState();
        }

        private BonusInfoRowWidget _getRow(RowType rowType)
        {
            // Runs once only. Attributes and the anchor come from the widget's state at the first
            // add, and later changes to them are not reread.
            if (null == _rows)
            {
                _rows = new List<BonusInfoRowWidget>();

                _loadUserAttrubutes();
                _keyPoint = Position;
                if (RowsAlign.right == _rowsAlign)
                {
                    _keyPoint.X += Width;
                }
            }

            // A row is created only when none has this type, so there is at most one row per
            // RowType.
            BonusInfoRowWidget row = _rows.Find(delegate(BonusInfoRowWidget w) { return rowType == w.rowType; });
            if (null == row)
            {
                row = new BonusInfoRowWidget();
                row.rowType = rowType;
                row.shiftW = _shiftW;
                AddChild(row);
                _rows.Add(row);
                // Keeps rows ordered by enum value (Eqip, Buff, Rune) whatever order they were
                // added in. The keys are unique, so the unstable List.Sort cannot reorder equal
                // entries.
                _rows.Sort(delegate(BonusInfoRowWidget w1, BonusInfoRowWidget w2)
                {
                    if (w1.rowType > w2.rowType) return 1;
                    if (w1.rowType < w2.rowType) return -1;
                    return 0;
                });
            }
            return row;
        }

        private void _loadUserAttrubutes()
        {
            string rowsAlignStr = GetUserAttributeHelper.getAsStr(this, _rowsAlignAttrName);
            // A missing or empty attribute keeps the default left alignment. An unknown value is
            // logged and also leaves the current alignment unchanged.
            if (!string.IsNullOrEmpty(rowsAlignStr))
            {
                switch (rowsAlignStr)
                {
                    case "left":
                        _rowsAlign = RowsAlign.left;
                        break;
                    case "right":
                        _rowsAlign = RowsAlign.right;
                        break;
                    default:
                        _log.Error("BonusInfoWidget._loadUserAttrubutes(): unknown value='{0}' for user attribute name='{1}'", rowsAlignStr, _rowsAlignAttrName);
                        break;
                }

            }
            // Both gaps are read on every attribute load, whether or not rows_align was present.
            _shiftW = GetUserAttributeHelper.getAsInt(this, _shiftWAttrName);
            _shiftH = GetUserAttributeHelper.getAsInt(this, _shiftHAttrName);
        }
    }
}
