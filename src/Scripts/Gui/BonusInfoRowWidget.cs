/*
 * Lays out a horizontal row of EquipInfoWidget icons. Each add method creates a child through
 * _createWidget and fills it from rune, aura, item or raw image and tooltip data. It then
 * invalidates and calls UpdateState, so OnUpdateState places the children left to right with a
 * shiftW gap between them. The row is sized to the total width and the tallest child.
 * BonusInfoWidget sets rowType and shiftW when it creates a row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Gui;

namespace Gui
{
    public class BonusInfoRowWidget : Widget
    {
        public const string TypeName = "BonusInfoRowWidget";
        /// <summary>
        /// Children in insertion order, which is also their left-to-right order. The list stays
        /// null until the first add, and IsEmpty treats null and an empty list alike.
        /// </summary>
        private List<EquipInfoWidget> _listItems;

        public BonusInfoRowWidget()
        {
            // The type check limits Reset to instances built exactly as this class; a derived
            // type's constructor gets no Reset call from here.
            if (GetType() == typeof(BonusInfoRowWidget))
            {
                Reset();
            }
            // default values
            rowType = BonusInfoWidget.RowType.Buff;
            shiftW = 0;
        }

        public BonusInfoWidget.RowType rowType { get; set; }
        /// <summary>
        /// The horizontal gap inserted between neighbouring items, never before the first one.
        /// </summary>
        public int shiftW { get; set; }
        public bool IsEmpty
        {
            get { return (null == _listItems) || (0 == _listItems.Count); }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public void addRune(BattleLogic1.RuneAction runeData, bool withEffect)
        {
            EquipInfoWidget widget = _createWidget();
            widget.addRune(runeData, withEffect);

            Invalidate();
            // Every add method ends this way, so the row is re-laid out with the new child
            // included.
            UpdateState();
        }

        public void addBuff(SharedTypes.GlobalImpacts.GlobalImpactDescription impact)
        {
            EquipInfoWidget widget = _createWidget();
            widget.setAura(impact);

            Invalidate();
            UpdateState();
        }

        public void addEquip(Loot.ItemDesc itemDesc)
        {
            EquipInfoWidget widget = _createWidget();
            widget.setItem(itemDesc, null);

            Invalidate();
            UpdateState();
        }

        public void addRawData(string imageId, string tooltipTextId)
        {
            EquipInfoWidget widget = _createWidget();
            widget.setRawData(imageId, tooltipTextId);

            Invalidate();
            UpdateState();
        }

        /// <summary>
        /// Creates the child, attaches it to this widget and records it, so layout and IsEmpty both
        /// see it.
        /// </summary>
        private EquipInfoWidget _createWidget()
        {
            EquipInfoWidget widget = new EquipInfoWidget();
            this.AddChild(widget);

            if (null == _listItems)
            {
                _listItems = new List<EquipInfoWidget>();
            }
            _listItems.Add(widget);
            return widget;
        }

        public override void OnUpdateState()
        {
            if (null != _listItems)
            {
                int posX = 0;
                int maxH = 0;
                _listItems.ForEach(delegate(EquipInfoWidget widget)
                {
                    // Example: widths 20 and 30 with shiftW 4 give X positions 0 and 24, and a row
                    // width of 54. A zero-width first item leaves posX at 0, so the second item
                    // gets no gap either.
                    if (posX > 0)
                    {
                        posX += shiftW;
                    }
                    widget.Position = new Geom2d.Vector(posX, 0);
                    posX += widget.Width;

                    maxH = Math.Max(widget.Height, maxH);
                });
                // With no items the list is null, and the size is left as it was.
                Size = new Geom2d.Size(posX, maxH);
            }

            base.OnUpdateState();
        }
    }
}
