/*
 * Runs a horizontally scrolling row of RollCrownItemWidget crowns, one per upgrade level of a
 * creature, and animates the row when the level rises. setData reads layout, speed and image
 * settings from the widget's user attributes, builds the crowns, and jumps the scroll so that the
 * next level's crown is centered. incUpgrLvl starts a two-stage sequence driven by OnUpdate. First
 * it scrolls back to the current level at the return speed; then it switches the crowns' states,
 * raises the stored level, scrolls on at the upgrade speed, and only after that calls the caller's
 * callback. While a scroll is in progress, setData refuses to run and incUpgrLvl calls its
 * callback at once.
 */
using System;
using DataStructs;
using UpgradeUnit = DataStructs.UpgradeUnit;
using Common;
using UnityEngine;
using Vector = Geom2d.Vector;

using Common.Logger;

namespace Gui
{
    public class RollCrownsProgressWidget : CustomWidget
    {
        public const string TypeName = "roll_crowns_progress";

        public const string shiftUserAttr = "shift"; // widget attr
        public const string returnSpeedUserAttr = "returnMoveSpeed"; // widget attr
        public const string upgrSpeedUserAttr = "upgradeMoveSpeed"; // widget attr
        public const string upgradedImgUserAttr = "crownImageUpgraded"; // image attr
        public const string currentImgUserAttr = "crownImageCurrent"; // image attr
        public const string availableImgUserAttr = "crownImageAvailable"; // image attr
        public const string maxImgUserAttr = "crownImageMax"; // image attr
        public const string cur2UpgrImageUserAttr = "cur2UpgrImage"; // image attr
        public const string avail2curImageUserAttr = "avail2curImage"; // image attr
        public const string changeUpgrFramesUserAttr = "changeUpgrFrames"; // image attr
        public const string changeUpgrImgTimeUserAttr = "changeUpgrImgTime"; // image attr


        /// <summary>
        /// One linear scroll from startPos to endPos, with fullTime = |end - start| / speed. Going
        /// from 0 to 150 at speed 25 takes 6 s with dir +1, and at 2 s OnUpdate places the bar at 0
        /// + 50.
        /// </summary>
        private class ScrolledData
        {
            public int startPos;
            public int endPos;
            public Action onFinishCallback;

            //lifetime data
            public float elapsedTime = float.Epsilon;
            public float fullTime = 1.0f;
            public float dir = 1.0f;
            public float speed = 25.0f;

            public ScrolledData(int startPos, int endPos, float speed, Action onFinishCallback)
            {
                this.startPos = startPos;
                this.endPos = endPos;
                elapsedTime = float.Epsilon;

                fullTime = Math.Abs(endPos - startPos ) / speed;
                this.speed = speed;
                dir = (endPos > startPos ) ? 1.0f : -1.0f;
                this.onFinishCallback = onFinishCallback;             
            }
        }

        private static readonly Logger _log = Logger.get(typeof(RollCrownsProgressWidget));

        /// <summary>
        /// Fallback values, used only until _getSettings overwrites them from the user attributes.
        /// </summary>
        private const int _defaultShift = 5;
        private const float _defaultReturnMoveSpeed = 150.0f;
        private const float _defaultUpgrMoveSpeed = 25.0f;

        [BindWidget("panel")]
        private PanelWidget _panel;

        private int _shift = _defaultShift;
        private float _returnMoveSpeed = _defaultReturnMoveSpeed;
        private float _upgrMoveSpeed = _defaultUpgrMoveSpeed;

        /// <summary>
        /// -1 means no crowns have been built yet; setData's same-level early return requires a
        /// level above -1, so the first call always builds.
        /// </summary>
        private int _currUpgrLvl = -1;
        private int _maxUpgrLvl = 0;
        private UpgradeUnit.UpgradeUnitDescription _allUpgr = null;

        /// <summary>
        /// Width of the last crown built; the layout and scroll formulas apply this single width to
        /// every crown index.
        /// </summary>
        private int _itemWidth = 0;

        /// <summary>
        /// Set by incUpgrLvl so that the end of the first scroll triggers the state change and the
        /// second scroll instead of the callback.
        /// </summary>
        bool _needUpgrade = false;

        private ScrolledData _scrolledData = null;

        //images
        public string crownImageIdAvailable { get; private set; } 
        public string crownImageIdCurrent { get; private set; } 
        public string crownImageIdUpgraded { get; private set; } 
        public string crownImageIdMax { get; private set; } 
        public string cur2UpgrImageId { get; private set; } 
        public string avail2curImageId { get; private set; } 
        public uint changeUpgrFrames { get; private set; } 
        public float changeUpgrImgTime { get; private set; } 

        public bool isScrolled { get { return !(null == _scrolledData); } } 

        public RollCrownsProgressWidget()
        {
            if (GetType() == typeof(RollCrownsProgressWidget))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            
            if (isScrolled)
            {
                var d = _scrolledData;
                d.elapsedTime += theDelta;

                // The bar is snapped to endPos and the scroll is cleared before anything else, so
                // the follow-up scroll created below is not wiped out.
                if (d.elapsedTime >= d.fullTime)
                {
                    _panel.HorzScrollBar.ScrollPos = d.endPos;
                    _scrolledData = null;

                    // Second stage: with _currUpgrLvl at 2, crown 3 becomes Upgraded and crown 4
                    // Current, the level becomes 3, and the next scroll carries the same callback.
                    // _needUpgrade is cleared so that scroll's end calls the callback.
                    if (_needUpgrade)
                    {
                        _setItemsNewState(_currUpgrLvl);
                        ++_currUpgrLvl;
                        _setScrollPosByUpgradeLevel(_currUpgrLvl, false, _upgrMoveSpeed, d.onFinishCallback);
                        _needUpgrade = false;
                    }
                    else if (null != d.onFinishCallback)
                    {
                        d.onFinishCallback();
                    }
                }
                else
                {
                    // The position is start + elapsed * speed * dir, rounded by Convert.ToInt32 to
                    // the nearest integer (halves go to even).
                    float dPos = d.elapsedTime * d.speed;
                    _panel.HorzScrollBar.ScrollPos = d.startPos + System.Convert.ToInt32(dPos * d.dir);
                }
            }
        }

        public void setData(ArmyUnit creatureDesc)
        {
            if (isScrolled)
            {
                _log.Error("RollCrownsProgressWidget.setData(): widget is busy");
                return ;
            }

            // Nothing is rebuilt when crowns already exist and the stored level equals the
            // creature's level.
            if (-1 < _currUpgrLvl && _currUpgrLvl == creatureDesc.upgradeLevel)
            {
                return ;
            }

            // Settings are read before building, because _init uses _shift and each crown reads
            // the image ids during its setData.
            _getSettings();

            _allUpgr = UpgradeUnit.UpgradeUnitManager.getUpgrDescByCreatureId(creatureDesc.uid);

            _currUpgrLvl = (int) creatureDesc.upgradeLevel;
            // The upgrade count is the number of crowns; crown levels run from 1 to _maxUpgrLvl.
            _maxUpgrLvl = _allUpgr.getUpgradesCount();

            _init(creatureDesc);
        }

        public void incUpgrLvl(Action onFinishCallback)
        {
            // Starts only when idle and below the last level; at the maximum level or mid-scroll,
            // the callback runs immediately with no animation.
            if (!isScrolled && _currUpgrLvl < _maxUpgrLvl)
            {
                // The first stage scrolls to the current level's position at the return speed;
                // OnUpdate runs the second stage when it ends.
                _setScrollPosByUpgradeLevel(_currUpgrLvl, false, _returnMoveSpeed, onFinishCallback);
                _needUpgrade = true;
            }
            else if (null != onFinishCallback)
            {
                onFinishCallback();
            }
        }

        private void _getSettings()
        {
            _shift = GetUserAttributeHelper.getAsInt(this, shiftUserAttr);
            _returnMoveSpeed = GetUserAttributeHelper.getAsSingle(this, returnSpeedUserAttr);
            _upgrMoveSpeed = GetUserAttributeHelper.getAsSingle(this, upgrSpeedUserAttr);

            crownImageIdAvailable = GetUserAttributeHelper.getAsStr(this, availableImgUserAttr);
            crownImageIdCurrent   = GetUserAttributeHelper.getAsStr(this, currentImgUserAttr);
            crownImageIdUpgraded  = GetUserAttributeHelper.getAsStr(this, upgradedImgUserAttr);
            crownImageIdMax       = GetUserAttributeHelper.getAsStr(this, maxImgUserAttr);

            cur2UpgrImageId  = GetUserAttributeHelper.getAsStr(this,  cur2UpgrImageUserAttr);
            avail2curImageId = GetUserAttributeHelper.getAsStr(this,  avail2curImageUserAttr);
            changeUpgrFrames = GetUserAttributeHelper.getAsUInt(this, changeUpgrFramesUserAttr);
            changeUpgrImgTime = GetUserAttributeHelper.getAsSingle(this, changeUpgrImgTimeUserAttr);
        }

        private void _init(ArmyUnit creatureDesc)
        {
            if (null != _panel)
            {
                _panel.RemoveAllChilds();

                Vector aPos = new Vector();

                // Crown i sits at x = (i - 1) * (width + shift): with width 40 and shift 5, three
                // crowns land at 0, 45 and 90, and the range ends at 130.
                for (int i = 1; i <= _maxUpgrLvl; ++i)
                {
                    if (1 != i)
                        aPos.X += _shift;

                    RollCrownItemWidget widget = new RollCrownItemWidget();
                    _panel.AddChild(widget);

                    var g = _calcState(i);

                    widget.setData(_allUpgr.getUpgradeDescByLevel(i), g, this, creatureDesc);
                    
                    _itemWidth = widget.Width; 

                    widget.Position = aPos;
                    aPos.X += widget.Width;
                }

                // The scroll range spans all crowns, then the bar jumps to the current level
                // without animation.
                _panel.HorzScrollBar.SetRange(0, aPos.X);
                _setScrollPosByUpgradeLevel(_currUpgrLvl, true, float.Epsilon, null);
            }
        }

        /// <summary>
        /// With force, the bar is set and the callback fires synchronously; otherwise a
        /// ScrolledData is created, and OnUpdate moves the bar and fires the callback when done.
        /// </summary>
        private void _setScrollPosByUpgradeLevel(int upgrLvl, bool force, float speed, Action onFinishCallback)
        {
            int endPos = _getScrollPosForUpgradeLevel(upgrLvl);

            if (force)
            {
                _panel.HorzScrollBar.ScrollPos = endPos;
                if (null != onFinishCallback)
                    onFinishCallback();
            }
            else
            {
                int startPos = _panel.HorzScrollBar.ScrollPos;
                // For level 1 the start position is lowered by one crown width plus half the shift
                // (integer division), e.g. 40 + 5/2 = 42.
                if (1 == upgrLvl)
                    startPos -=  _itemWidth + _shift / 2;
                _scrolledData = new ScrolledData(startPos, endPos, speed, onFinishCallback);
            }
        }

        private int _getScrollPosForUpgradeLevel(int upgrLvl)
        {
            // Centers the crown at index upgrLvl (the crown for level upgrLvl + 1) in the panel,
            // clamped at 0. For level 2, width 40, shift 5 and panel width 100: 2 * 45 + 20 - 50 =
            // 60, so the view spans 60 to 160 around that crown's center at 110.
            int pos = Math.Max(0, upgrLvl * (_itemWidth + _shift) + _itemWidth / 2 - _panel.Width / 2);

            return pos;
        }

        /// <summary>
        /// Levels up to the current one are Upgraded, the next is Current, and the rest are
        /// Available; with level 2 that gives Upgraded for 1 and 2, Current for 3, and Available
        /// from 4 on.
        /// </summary>
        private RollCrownItemWidget.State _calcState(int checkedUpgrLvl)
        {
            var result = RollCrownItemWidget.State.Available;
            if (checkedUpgrLvl <= _currUpgrLvl)
                result = RollCrownItemWidget.State.Upgraded;
            else if (checkedUpgrLvl == _currUpgrLvl + 1)
                result = RollCrownItemWidget.State.Current;

            return result;
        }

        private void _setItemsNewState(int upgrLvl)
        {
            // Children that are not crowns are skipped; only the two crowns after upgrLvl change,
            // and setNewState without force lets them animate.
            int asUpgraded = upgrLvl + 1;
            int asNext = upgrLvl + 2;
            _panel.ForEachChild(false, w =>
            {
                var crowWidget = w as RollCrownItemWidget;
                if (null != crowWidget)
                {
                    if (crowWidget.upgradeLevel == asUpgraded)
                        crowWidget.setNewState(RollCrownItemWidget.State.Upgraded, false);
                    else if (crowWidget.upgradeLevel == asNext)
                        crowWidget.setNewState(RollCrownItemWidget.State.Current, false);                   
                }
            });
        }
    }
}
