/*
 * Displays an NPC army as a single row with a fixed number of unit slots, scrolled one stack at a
 * time by left and right buttons. setNpcData stores the army description, resets the scroll
 * offset, derives UID and Name, and rebuilds the row. Rebuilding does nothing until
 * OnAddedToParent has hooked the buttons and set _bControlsInited, and that call then performs the
 * first build. Each slot shows either the exact stack count or a coarse size grade from session
 * coefficients, depending on setShowStacks. While the tutorial runs, the stack list is treated as
 * absent, so every slot is blank and the scroll buttons are hidden.
 */
using System;
using Common;

namespace Gui
{
    public class ArmyEnemyInfoWidget : CustomWidget
    {
        public const string TypeName = "ArmyEnemyInfoWidget";

        public const string _avatarPath = "textures/units_avatars/";

        [BindWidget("leftBtn")]
        protected ButtonWidget _leftBtn;
        [BindWidget("rightBtn")]
        protected ButtonWidget _rightBtn;
        [BindWidget("armyInfo")]
        protected PanelWidget _armyInfo;
        [BindWidget("army")]
        protected Widget _army;

        public UInt64 UID {
            get;
            private set;
        }

        public SharedTypes.ArmyDescription npcDesc
        {
            get;
            private set;
        }
        public Protocol.SimpleHeroDescription playerDesc
        {
            get;
            private set;
        }

        bool _bControlsInited = false;
        /// <summary>
        /// Number of unit slots built per row. The two-argument setNpcData replaces it, and
        /// _clearData leaves it unchanged.
        /// </summary>
        int _maxVisibleStackCount = 6;
        /// <summary>
        /// Index of the stack shown in the first slot. _setArmyViewPos keeps it between 0 and stack
        /// count minus slot count.
        /// </summary>
        int _startVisiblePos = 0;
        /// <summary>
        /// When true, slots show exact counts; when false, non-empty stacks show a grade from
        /// _getGradationFromCount instead.
        /// </summary>
        bool _bShowStacks = false;

        public ArmyEnemyInfoWidget()
        {
            if (GetType() == typeof(ArmyEnemyInfoWidget))
            {
                Reset();
            }
        }
        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            _leftBtn.Listener += OnButtonListener;
            _rightBtn.Listener += OnButtonListener;

            _armyInfo.WantFocus = false;
            // Set only after the button listeners are attached, so setNpcData calls made before
            // this store data without building the row.
            _bControlsInited = true;

            _updateWidget();
        }

        public void setShowStacks(bool bShowStacks)
        {
            _bShowStacks = bShowStacks;
            _updateWidget();
        }
        public void setNpcData(SharedTypes.ArmyDescription desc, int maxStacksCount)
        {
            // The slot count is set before the overload runs, so the rebuild it triggers already
            // uses the new value.
            _maxVisibleStackCount = maxStacksCount;

            setNpcData(desc);
        }
        public void setNpcData(SharedTypes.ArmyDescription desc)
        {
            // Clearing first resets UID and the scroll offset, so a new army always starts at its
            // first stack.
            _clearData();

            npcDesc = desc;
            _setNpcUid();
            
            _updateWidget();
        }
        void _updateWidget()
        {
            if(!_bControlsInited)
                return;

            _clearGui();

            _fillArmyData();
        }
        /// <summary>
        /// Maps a stack size to a grade from 1 to 5 using the session thresholds; the only caller
        /// passes counts above zero. For example, with thresholds of 5, 10, 20 and 50, a count of
        /// 12 gives 3 and a count of 60 gives 5.
        /// </summary>
        int _getGradationFromCount(uint count)
        {
            var session = GameCore.getSession();
            if (count <= session.baseCoefficients.fewUnitsInStack && count > 0)
                return 1;
            if (count <= session.baseCoefficients.aLittleUnitsInStack)
                return 2;
            if (count <= session.baseCoefficients.aGroupOfUnitsInStack)
                return 3;
            if (count <= session.baseCoefficients.manyUnitsInStack)
                return 4;
            if (count > session.baseCoefficients.manyUnitsInStack)
                return 5;

            return 0;
        }
        void _fillArmyData()
        {
            _armyInfo.RemoveAllChilds();
            _army.Visible = true;

            if (_army.Visible)
                _armyInfo.Visible = true;

            if (!_armyInfo.Visible)
            {
                _updateScrollButtons();
                return;
            }

            System.Collections.Generic.List<SharedTypes.StackDescription> stacks = _getStacks();

            SizerWidget row = SizerWidget.addAlignedRow(_armyInfo,
                (sizer) =>
                {
                    // Slot i shows stack i plus the scroll offset. For 8 stacks, 6 slots and
                    // offset 2, the row shows stacks 2 through 7. A slot past the end keeps unit
                    // id uint.MaxValue and count 0, and takes the exact-count branch below.
                    for (int stackIndex = 0; stackIndex < _maxVisibleStackCount; stackIndex++)
                    {
                        int vaildStackIndex = stackIndex + _startVisiblePos;
                        uint unitId = uint.MaxValue;
                        uint count = 0;


                        if (stacks != null)
                        {
                            for (int i = 0; i < stacks.Count; i++)
                            {
                                if (vaildStackIndex == i)
                                {
                                    unitId = stacks[i].creature_id;
                                    count = stacks[i].count;
                                    break;
                                }
                            }
                        }
                        var infoWidget = new UnitInfoWidget(UnitInfoWidget.SizeType.Medium);
                        infoWidget.Listener = UnitInfoListener;
                        sizer.AddChild(infoWidget).SetFlexible(false);

                        if (_bShowStacks || count <= 0)
                        {
                            infoWidget.initStoreItem(unitId, (int)count, true, false, false);
                        }
                        else
                        {
                            infoWidget.initStoreItem(unitId, _getGradationFromCount(count), true, false, false, true, false);
                        }

                        // A spacer goes between slots but not after the last one.
                        if (stackIndex != _maxVisibleStackCount - 1)
                        {
                            sizer.AddSpacer(1);
                        }
                    }
                });
            
            _updateScrollButtons();
        }
        void _updateScrollButtons()
        {
            // Both buttons appear only when there are more stacks than slots. Left is enabled past
            // the first position. Right is enabled until the offset reaches stack count minus slot
            // count, which is 2 for 8 stacks and 6 slots; Math.Max keeps that limit at 0 for short
            // armies.
            int stacksCount = _getStacksCount();

            _leftBtn.Visible = stacksCount > _maxVisibleStackCount;
            _rightBtn.Visible = stacksCount > _maxVisibleStackCount;

            _leftBtn.Enabled = (_startVisiblePos > 0);
            int lastPossiblePos = System.Math.Max(0, stacksCount - _maxVisibleStackCount);
            _rightBtn.Enabled = (_startVisiblePos < lastPossiblePos);
        }
        void _setNpcUid()
        {
            if (npcDesc == null)
                return;

            var armSessId = npcDesc.armySessionId;
            // The army id fills the upper 32 bits and the session id is OR-ed into the lower bits,
            // so army 5 in session 7 gives 0x0000000500000007.
            var armId = ((UInt64)npcDesc.armyId) << 32;
            UID = armId | armSessId;
            Name = npcDesc.armyId.ToString();
        }
        void _clearData()
        {
            UID = 0;
            npcDesc = null;
            _startVisiblePos = 0;
        }
        void _clearGui()
        {
            _armyInfo.RemoveAllChilds();
            _armyInfo.Visible = false;
        }
        public void UnitInfoListener(UnitInfoWidget theWidget, UnitInfoWidget.UnitInfoEvent theEvent,
            object theParam1, object theParam2, object theParam3)
        {
            switch (theEvent)
            {
                case UnitInfoWidget.UnitInfoEvent.MouseEnter:
                    {
                        MouseEnter();
                        break;
                    }
                case UnitInfoWidget.UnitInfoEvent.MouseLeave:
                    {
                        MouseLeave();
                        break;
                    }
                case UnitInfoWidget.UnitInfoEvent.MouseDown:
                    {
                        // The casts expect the parameters as a key code and a position, plus an
                        // int for clicks; an argument of another type makes the cast throw
                        // InvalidCastException.
                        MouseButtonDown((UnityEngine.KeyCode)theParam1, (Geom2d.Vector)theParam2);
                        break;
                    }
                case UnitInfoWidget.UnitInfoEvent.MouseClick:
                    {
                        MouseButtonClick((UnityEngine.KeyCode)theParam1, (Geom2d.Vector)theParam2, (int)theParam3);
                        break;
                    }
            }
        }
        public void OnHintAreaEvent(HintAreaWidget theWidget, HintAreaEvent theEvent,
            object theParam1, object theParam2, object theParam3)
        {
            switch (theEvent)
            {
                case HintAreaEvent.MouseEnter:
                    {
                        
                        MouseEnter();
                        break;
                    }
                case HintAreaEvent.MouseLeave:
                    {
                        
                        MouseLeave();
                        break;
                    }
                case HintAreaEvent.MouseDown:
                    {
                        MouseButtonDown((UnityEngine.KeyCode)theParam1, (Geom2d.Vector)theParam2);
                        break;
                    }
                case HintAreaEvent.MouseUp:
                    {
                        MouseButtonUp((UnityEngine.KeyCode)theParam1, (Geom2d.Vector)theParam2);
                        break;
                    }
                case HintAreaEvent.MouseClick:
                    {
                        MouseButtonClick((UnityEngine.KeyCode)theParam1, (Geom2d.Vector)theParam2, (int)theParam3);
                        break;
                    }
            }
        }

        public void OnButtonListener(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
        {
            switch (theEvent)
            {
                case ButtonEvent.MouseEnter: MouseEnter(); break;
                case ButtonEvent.MouseLeave: MouseLeave(); break;
                // Press and click also go through MouseEnter, and a click then scrolls by one
                // stack in the direction of the button that sent it.
                case ButtonEvent.MouseDown:
                    {
                        MouseEnter();
                        break;
                    }
                case ButtonEvent.Click:
                    {
                        MouseEnter();
                        if (theWidget == _leftBtn)
                            _setArmyViewPos(false);
                        else if (theWidget == _rightBtn)
                            _setArmyViewPos(true);
                        break;
                    }
            }
        }
        System.Collections.Generic.List<SharedTypes.StackDescription> _getStacks()
        {
            var army = _getArmy();
            // During the tutorial no stacks are reported, which blanks every slot and hides the
            // scroll buttons.
            if (army != null && !TutorialManager.Singleton.Started)
                return army.stacks;

            return null;
        }

        int _getStacksCount()
        {
            var stacks = _getStacks();
            if (stacks != null)
                return stacks.Count;
            return 0;
        }

        /// <summary>
        /// Moves the offset by one within 0 and stack count minus slot count, and rebuilds the row
        /// only when it actually moved; at either end the call does nothing.
        /// </summary>
        void _setArmyViewPos(bool bForward)
        {
            if (!bForward)
            {
                if (_startVisiblePos > 0)
                {
                    _startVisiblePos--;
                    _fillArmyData();
                }
            }
            else
            {
                int lastPossiblePos = System.Math.Max(0, _getStacksCount() - _maxVisibleStackCount);

                if (_startVisiblePos < lastPossiblePos)
                {
                    _startVisiblePos++;
                    _fillArmyData();
                }
            }
        }

        SharedTypes.ArmyDescription _getArmy()
        {
            return npcDesc;
        }

        public void updateGuiState()
        {
            _updateWidget();
        }
    }
}
