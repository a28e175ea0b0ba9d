/*
 * Lays out a grid of unit stacks, three per row, with the slot count chosen by the form name, and
 * adds optional buy-back buttons, death effects and a movable selection frame. Callers queue
 * UnitInfoWidgets with setCreature and then call showStacks, which rebuilds the panel from the
 * queue and pads the remaining slots with blank Big widgets. A buy-back click checks the cost
 * against the player's money and opens a UnitCountForm. On confirmation the widget sends a restore
 * request, and the server answer updates or clears the matching slot before showStacks rebuilds
 * the grid.
 */
using System.Collections.Generic;
using Gui;
using UnityEngine;
using Loot;
using Common;
using System;

namespace Gui
{
class UnitsInTreatmentWidget : CustomWidget
{
    [BindWidget("panel")]
    protected PanelWidget _unitsPanel;

    /// <summary>
    /// Defaults to Small mode with 3 slots.
    /// </summary>
    public UnitsInTreatmentWidget()
    {
        _mode = Mode.Small;
        _slotsCount = SlotCount.Small;
        if (GetType() == typeof(UnitsInTreatmentWidget))
        {
            Reset();
        }
    }

    /// <summary>
    /// The form name's index in _widgets becomes the Mode. An unmatched name leaves Mode.Unknown
    /// and a slot count of 0, so setCreature accepts nothing and showStacks lays out no slots.
    /// </summary>
    public UnitsInTreatmentWidget(string formName)
    {
        for(int i = 0; i < _widgets.Length; i++)
        {
            if(_widgets[i] == formName)
            {
                _mode = (Mode)i;
                switch(_mode)
                {
                    case Mode.Big:
                    case Mode.Friend:
                    case Mode.Treatment:
                        _slotsCount = SlotCount.Big;
                        break;
                    case Mode.Normal:
                        _slotsCount = SlotCount.Normal;
                        break;
                    case Mode.Small:
                        _slotsCount = SlotCount.Small;
                        break;
                }
                break;
            }
        }
        if (GetType() == typeof(UnitsInTreatmentWidget))
        {
            Reset();
        }
    }

    /// <summary>
    /// The order must match the Mode enum, because both constructor and GetTypeName convert by
    /// index.
    /// </summary>
    private static string[] _widgets = {
		"unitsInTreatmentBig",
		"unitsInTreatmentNormal",
		"unitsInTreatmentSmall",
		"unitsInTreatmentFriend",
		"unitsInTreatment"};

    public static bool isSupportedForm(string formName)
    {
        for (int i = 0; i < _widgets.Length; ++i)
        {
            if(_widgets[i] == formName)
            {
                return true;
            }
        }

        return false;
    }

    public enum Mode
    {
        Big,
        Normal,
        Small,
        Friend,
        Treatment,
        Unknown
    }

    public override string GetTypeName()
    {
        return GetTypeName(_mode);
    }

    public static string GetTypeName(Mode mode)
    {
        if (mode == Mode.Unknown)
        {
            return string.Empty;
        }
        return _widgets[(int)mode];
    }
    private Mode _mode = Mode.Unknown;
    /// <summary>
    /// Each value is the number of slots, laid out three per row: Big fills 4 rows, Normal 2 and
    /// Small 1.
    /// </summary>
    private enum SlotCount
    {
        Big = 12,
        Normal = 6,
        Small = 3,
        Unknown = 0
    }

    private string _button_image  = "textures/interface/battle_result/btn_buyout";
    private string _selected_image = "textures/interface/battle_result/selector_58x58";
    private string _dead_selector = "textures/interface/battle_result/selector_dead_warning_58x58";

    /// <summary>
    /// A click is matched against _buttons, and the button's parent must be a UnitInfoWidget,
    /// because showStacks adds each button to its unit widget.
    /// </summary>
    public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
    {
        if (theEvent == ButtonEvent.Click)
        {
            foreach (ButtonWidget bw in _buttons)
            {
                if (theButton == bw)
                {
                    
                    DataStructs.ArmyUnit unitdesk = DataStructs.ArmyUnit.getDescByCreatureId((bw.Parent as UnitInfoWidget).creatureUid);
                    Logic.LogicSession _session = GameCore.getSession();

                    uint maxCount = 0;
                    uint money = (uint)_session.playerData.description.GetMoney(SharedTypes.MoneyType.Money);
                    // The unit's resurrect cost is multiplied by the session coefficient truncated
                    // to uint; a zero result shows an error dialog instead of the count form.
                    uint cost = unitdesk.resurrectCost * (uint)_session.baseCoefficients.dieCostResurrectCoeff;
                    if (cost == 0)
                    {
                        var state = new Logic.InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                        state.setTitle("MT_Error");
                        state.setText("MT_CostNotSetRes");
                        _session.addTask(state);
                        return;
                    }
                    // With money 1000 and cost 300, maxCount is 3, then capped by the stack size;
                    // a stack of 2 gives 2. If the player cannot afford even one unit, the money
                    // shop opens instead.
                    maxCount = money / cost;
                    if (maxCount == 0)
                    {
                        GameMoneyMinishopForm.show();
                        return;
                    }
                    maxCount = Math.Min((bw.Parent as UnitInfoWidget).unitsCount, maxCount);

                    _unitsRevive = UnitCountForm.Show();
                    _unitsRevive.Listener = unitCountListener;
                    // The capped count is passed for both count arguments.
                    _unitsRevive.setReviveData((bw.Parent as UnitInfoWidget).creatureUid,UnitCountForm.ObjectType.Unit, maxCount,  maxCount, cost, UnitCountForm.BuyType.Money);
                }
            }
        }
        else if (theEvent == ButtonEvent.MouseEnter)
        {
            // The tooltip opens only when the button has text, using the root form's tooltip name
            // and delay.
            if (theButton != null && !string.IsNullOrEmpty(theButton.ToolTip.Text))
            {
                ToolTip.Show(theButton, ((Form)Root).ToolTipName, ((Form)Root).ToolTipDelay);
            }
        }

        else if (theEvent == ButtonEvent.MouseLeave)
        {
            if (theButton != null)
            {
                ToolTip.Hide(((Form)Root).ToolTipName);
            }
        }
    }

    public void setCreature(UnitInfoWidget w)
    {
        setCreature(w,false);
    }
    /// <summary>
    /// Entries beyond the slot count are dropped; this overload sets no blood or death effect.
    /// </summary>
    public void setCreature(UnitInfoWidget w, bool isShowBtn)
    {
        if (_creatures.Count < (int)_slotsCount)
        {
            _creatures.Add(new SlotUnit(w, isShowBtn, false, false));
        }
    }
    public void setCreature(UnitInfoWidget w, bool isShowBtn, bool showBlood, bool showDeath)
    {
        if (_creatures.Count < (int)_slotsCount)
        {
            _creatures.Add(new SlotUnit(w, isShowBtn, showBlood, showDeath));
        }
    }
    /// <summary>
    /// Old buttons are hidden first because they are children of the unit widgets, not the panel;
    /// those widgets are reused from _creatures, so clearing the panel alone would leave stale
    /// buttons on them.
    /// </summary>
    public void showStacks()
    {
        foreach (ButtonWidget oldButton in _buttons)
        {
            oldButton.Visible = false;
        }
        _unitsPanel.RemoveAllChilds();
        _unitWidgets.Clear();
        _selectedSlot = -1;
        _buttons = new List<ButtonWidget>();
        for(int i = 0; i < (int)_slotsCount; i++)
        {
            // Slot 7 gives row 2, column 1, so the widget is placed at (wid, 2*h).
            int row = i/3;
            int column = i%3;
            UnitInfoWidget w = null;
            if(i < _creatures.Count)
            {
                w = _creatures[i].widget;
            }
            else
            {
                w = new UnitInfoWidget(UnitInfoWidget.SizeType.Big);
            }
            int h = w.Height;
            int wid = w.Width;
            w.Position = new Geom2d.Vector(column*wid, row*h);
            ImageWidget sel = new ImageWidget();
            sel.ImageId = _dead_selector;
            sel.Size = new Geom2d.Size(58,58);
            // The warning frame sits one pixel inside the slot and is made visible only for slots
            // that get a buy-back button.
            sel.Position = new Geom2d.Vector(column*wid+1, row*h+1);
            sel.Visible = false;
            sel.SetAttribute("mouse_visible","0");
            _unitsPanel.AddChild(w);
            _unitsPanel.AddChild(sel);
            _unitWidgets.Add(w);
            w.UpdateState();
            if (i < _creatures.Count)
            {
                if (_creatures[i].showMoney)
                {
                    ButtonWidget but = new ButtonWidget();
                    but.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("BR_TreatmentTooltip", 
                        DataStructs.ArmyUnit.getDescByCreatureId(_creatures[i].widget.creatureUid).resurrectCost * (uint)GameCore.getSession().baseCoefficients.dieCostResurrectCoeff, 
                        GameCore.getSession().playerData.description.GetMoney(SharedTypes.MoneyType.Money));
                    but.ImageId = _button_image;
                    but.SetAttribute("image_cols","4");
                    but.Size = new Geom2d.Size(27,27);
                    // This puts the 27-pixel button at the top-right corner, 3 pixels from the
                    // slot's right edge.
                    but.Position = new Geom2d.Vector(wid - but.Width - 3, 2);
                    but.Listener += OnButtonEvent;
                    _buttons.Add(but);
                    w.AddChild(but);
                    sel.Visible = true;
                }
                if (_creatures[i].showDeath)
                {
                    ParticleEmitterWidget blood = new ParticleEmitterWidget();
                    blood.Position = new Geom2d.Vector(0, 0);
                    blood.Size = new Geom2d.Size(60, 60);
                    blood.MouseVisible = false;
                    blood.PrefabName = "prefabs/gui_effects/fx_unit_death";
                    blood.LifeTime = 1.0f;
                    blood.Loop = true;
                    w.AddChild(blood);
                    blood.UpdateState();
                    blood.StartEffectEx();
                }
            }
        }
        // The selection frame is rebuilt hidden each time, matching _selectedSlot, which was reset
        // to -1 above.
        _selectorWidget = new ImageWidget();
        _selectorWidget.Visible = false;

		_selectorWidget.ImageId = _selected_image;
		_selectorWidget.Width   = 58 ;
		_selectorWidget.Height  = 58 ;

        _unitsPanel.AddChild(_selectorWidget);
    }

    /// <summary>
    /// The form reference and listener are dropped on every deactivate; a revive is sent only when
    /// the form was confirmed in Revive mode.
    /// </summary>
    void unitCountListener(Form theForm, FormEvent theEvent, object theParam)
    {
        if (theForm == _unitsRevive && theEvent == FormEvent.Deactivate)
        {
            _unitsRevive.Listener = null;
            if (_unitsRevive.isOk)
            {
                if (_unitsRevive.mode == UnitCountForm.Mode.Revive)
                {
                    _tryRevive(_unitsRevive.Uid, _unitsRevive.count1);
                }
            }
            _unitsRevive = null;
        }
    }
    /// <summary>
    /// All buy-back buttons are disabled until the answer arrives, where showStacks replaces them
    /// with new enabled ones.
    /// </summary>
    void _tryRevive(uint uid, uint count)
    {
        foreach (ButtonWidget bw in _buttons)
        {
            bw.Enabled = false;
        }

        SharedTypes.ArmyStoreDescription store = new SharedTypes.ArmyStoreDescription(uid, count);
        if (GameCore.getSession().serverLocation != null)
        {
            GameCore.getSession().serverLocation.restoreCreatureRequest(store, onReviveAnswer);
        }
    }
    /// <summary>
    /// The slot is matched by creature uid, and rest is the stack size minus the revived count:
    /// reviving 2 of 5 reinitialises the slot with 3. At zero, the slot gets a blank Big widget but
    /// stays in _creatures, so it still counts as used. showStacks runs even when result is null.
    /// </summary>
    void onReviveAnswer(SharedTypes.ArmyStoreDescription result, int status)
    {
        if (result != null)
        {
            for (int i = 0; i < _creatures.Count; ++i)
            {
                if (_creatures[i].widget.creatureUid == result.creature_id)
                {
                    uint rest = _creatures[i].widget.unitsCount - result.count;
                    if (rest == 0)
                    {
                        // delete all
                        _creatures[i].widget.RemoveAllChilds();
                        _creatures[i] = new SlotUnit(new UnitInfoWidget(UnitInfoWidget.SizeType.Big), false, false, false);
                    }
                    else
                    {
                        // refresh all
                        _creatures[i].widget.initStoreItem(result.creature_id, (int)rest, false, false, false);
                    }
                }
            }
        }
        showStacks();
    }

    public int getSlotsCount()
    {
        return (int)_slotsCount;
    }
    /// <summary>
    /// Blank placeholders left by a full revive count as used, not empty.
    /// </summary>
    public int getEmptySlotsCount()
    {
        return (int)_slotsCount - _creatures.Count;
    }
    public int getUsedSlotsCount()
    {
        return _creatures.Count;
    }
    public int getSelectedSlot()
    {
        return _selectedSlot;
    }

    /// <summary>
    /// -1 hides the frame, while an out-of-range value is stored but leaves the frame as it was.
    /// Because the frame is created by showStacks, showStacks must have run first.
    /// </summary>
    public void setSelectedSlot(int selectedSlot)
    {
        if (_selectedSlot != selectedSlot)
        {
            this._selectedSlot = selectedSlot;
            if (_selectedSlot == -1)
            {
                _selectorWidget.Visible = false;
            }
            else if (0 <= _selectedSlot && _selectedSlot < _unitWidgets.Count)
            {
                _selectorWidget.Position = new Geom2d.Vector(_unitWidgets[_selectedSlot].X+1, _unitWidgets[_selectedSlot].Y+1);
                _selectorWidget.Visible = true;
            }
        }
    }

    /// <summary>
    /// Returns null or valid UnitInfoWidget
    /// </summary>
    /// <param name="selectedSlot">Slot id</param>
    /// <returns>Return instance of UnitInfoWidget</returns>
    public UnitInfoWidget getUnitInfoWidget(int selectedSlot)
    {
        // This indexes the widgets built by the last showStacks, so padded slots return blank
        // placeholder widgets rather than null.
        if (0 <= selectedSlot && selectedSlot < _unitWidgets.Count)
        {
            return _unitWidgets[selectedSlot];
        }

        return null;
    }

    /// <summary>
    /// Entry queued by setCreature; showMoney adds the buy-back button and warning frame, and
    /// showDeath adds the looping death effect.
    /// </summary>
    private class SlotUnit
    {
        public UnitInfoWidget widget;
        public bool showMoney;
        public bool showBlood;
        public bool showDeath;

        public SlotUnit(UnitInfoWidget widget, bool showMoney, bool showBlood, bool showDeath)
        {
            this.widget = widget;
            this.showMoney = showMoney;
            this.showBlood = showBlood;
            this.showDeath = showDeath;
        }
    }

    /// <summary>
    /// _creatures holds the queued entries, at most the slot count; _unitWidgets holds one widget
    /// per slot built by showStacks, including blank ones.
    /// </summary>
    private List<SlotUnit> _creatures = new List<SlotUnit>();
    private List<UnitInfoWidget> _unitWidgets = new List<UnitInfoWidget>();
    private List<ButtonWidget> _buttons = new List<ButtonWidget>();
    private SlotCount _slotsCount;
    private int _selectedSlot = -1;
    private ImageWidget _selectorWidget;
    private UnitCountForm _unitsRevive;
}
}
