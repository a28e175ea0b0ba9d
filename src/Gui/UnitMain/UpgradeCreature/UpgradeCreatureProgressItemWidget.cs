/*
 * Draws one crown cell in the upgrade progress grid. Its image is chosen from the four crown image
 * ids held by the parent progress widget, according to the cell's state. setData stores that
 * parent and draws the initial image. Changing state invalidates the cell and redraws it only when
 * the value really changes.
 */
using System;
using UnityEngine;
using Geom2d;

namespace Gui
{
    public class UpgradeCreatureProgressItemWidget : CustomWidget, IToolTipOwner
    {
        private ToolTipData _toolTipData = new ToolTipData();
        
        [BindWidget("image")]
        protected ImageWidget _imageWidget;
        [BindWidget("tooltip")]
        protected HintAreaWidget _hintAreaWidget;

        /// <summary>
        /// Lock is the starting state, and it matches the image setData draws, so a later state of
        /// Lock needs no redraw.
        /// </summary>
        private State _state = State.Lock;

        UpgradeCreatureProgressWidget _parent;

        public new const string TypeName = "UpgradeCreatureProgressItemWidget";

        public UpgradeCreatureProgressItemWidget() {
            if ((base.GetType() == typeof(UpgradeCreatureProgressItemWidget))) {
                this.Reset();
            }
        }

        public State state {
            get {
                return _state;
            }
            set {
                // Assigning the current state again does nothing.
                if (value != _state) {
                    _state = value;
                    this.Invalidate();
                    _onUpdateState();
                }
            }
        }

        public override string GetTypeName() {
            return TypeName;
        }

        public override void OnRemovedFromParent() {
            base.OnRemovedFromParent();
            // The cell is hidden once it has been removed from its parent.
            this.Visible = false;
        }

        /// <summary>
        /// Only the parent is stored; upgradeLevel and tooltipForm are not used. It must run before
        /// state is assigned, because the redraw reads the parent's image ids.
        /// </summary>
        public void setData(int upgradeLevel, ToolTipForm tooltipForm, UpgradeCreatureProgressWidget parent) {
            _parent = parent;
            _onUpdateState();
        }

        void _getTooltipContext(String theName, ref String theValue, ref bool theResult) {
        }

        void _onUpdateState() {
            if (_imageWidget != null) {
                string imageId = _parent.crownImageIdLocked;
                // Lock, and any state without a case of its own, keeps the locked image.
                switch(state) {
                    case State.Available:
                        imageId = _parent.crownImageIdAvailable;
                        break;
                    case State.Current:
                        imageId = _parent.crownImageIdCurrent;
                        break;
                    case State.Upgraded:
                        imageId = _parent.crownImageIdUpgraded;
                        break;
                }

                _imageWidget.ImageId = imageId;
            }
        }
        
        public ToolTipData ToolTip
        {
            get { return _toolTipData; }
        }
        
        bool IToolTipOwner.IsMouseOver
        {
            get { return IsMouseOver; }
        }

        /// <summary>
        /// Set by the progress widget: Lock is beyond the last upgrade, Upgraded is at or below the
        /// current level, Current is the next level, and Available is any later level that exists.
        /// </summary>
        public enum State {
            Lock,
            Upgraded,
            Available,
            Current
        }
    }
}
