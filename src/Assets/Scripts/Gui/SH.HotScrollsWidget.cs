/*
 * Holds the quick-scroll slots of the arena spell panel, six per row, and binds child widgets
 * named quickScroll0, quickScroll1 and so on to slot indices. populateHotScrolls sets slot
 * visibility, locks and scrolls from the hero description. Clicks go through onQuickScrollClick to
 * the arena's hot spell panel helper, while select, deselect and the cooldown methods update slot
 * state from outside. Per-scroll count overrides are stored here and trigger a repopulate.
 * HotScrollsWidget1 to 3 fix the row count and the type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gui
{
    public class HotScrollsWidget : CustomWidget
    {
        public const string TypeName = "hotScrollWidget";

        const string QUICK_SCROLL_PREFIX = "quickScroll";

        private readonly int _rowsCount;
        public int rowsCount { get { return _rowsCount; } }
        /// <summary>
        /// Six slots per row: 2 rows give 12 slots, indices 0 to 11.
        /// </summary>
        public int slotsCount { get { return rowsCount * 6; } }

        /// <summary>
        /// Indexed by slot; an entry stays null when no child widget was bound for that slot.
        /// </summary>
        private List<SpellbookQuickScrollWidget> _quickScrollWidgets;
        private ArenaForm _arenaForm;

        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(HotScrollsWidget));

        /// <summary>
        /// Maps a scroll id to a count, filled by overrideScrollsCount; entries are replaced but
        /// never removed.
        /// </summary>
        private Dictionary<uint, uint> _overrideScrollsCount = new Dictionary<uint, uint>();

        [BindWidget("disableShadow")]
        protected ImageWidget _disabledShadow;

        public HotScrollsWidget(int rowsCount)
        {
            _rowsCount = rowsCount;
            _quickScrollWidgets = new List<SpellbookQuickScrollWidget>(slotsCount);
            // The list is filled with nulls first so OnBindWidget, which only checks existing
            // indices, can assign slots by index.
            for (int i = 0; i < slotsCount; ++i) _quickScrollWidgets.Add(null);

            // Subclasses skip Reset here and call it in their own constructors once this one
            // finishes.
            if (GetType() == typeof(HotScrollsWidget)) Reset();
        }

        public bool hideBecausePvPBattle { get; set; }

        public void setArenaForm(ArenaForm arenaForm)
        {
            this._arenaForm = arenaForm;
            // The panel starts disabled once attached to an arena form; setEnabled must be called
            // before clicks are accepted.
            this.setEnabled(false);
        }

        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);
            for (var i = 0; i < _quickScrollWidgets.Count; ++i)
            {
                // A child named quickScroll5 goes to index 5 and gets slotIndex 6, because
                // slotIndex counts from 1; names beyond slotsCount are ignored.
                if (theChild.Name == QUICK_SCROLL_PREFIX + i.ToString())
                {
                    var scroll = theChild as SpellbookQuickScrollWidget;
                    if (scroll != null)
                    {
                        scroll.Listener += onQuickScrollClick;
                        scroll.hotScrollsPanel = this;
                        scroll.slotIndex = i + 1;
                        _quickScrollWidgets[i] = scroll;
                    }
                }
            }
        }

        public void populateHotScrolls()
        {
            var session = GameCore.getSession();
            if (session == null) return;
            var playerData = session.playerData;
            if (playerData == null || playerData.description == null) return;

            for (var i = 0; i < _quickScrollWidgets.Count; ++i)
            {
                var qsWidget = _quickScrollWidgets[i];
                if (qsWidget != null)
                {
                    // First pass: slots in rows above hotSpellsRows are hidden, and slots at or
                    // past hotSpellsSlots show a lock; with 4 slots, indices 4 onward are locked.
                    var row = SpellbookQuickScrollWidget.getScrollRow(i);
                    qsWidget.Visible = row <= playerData.description.hotSpellsRows;
                    qsWidget.showLockImage(playerData.description.hotSpellsSlots <= i);
                }
            }

            if (playerData.description.hotSpells == null) return;
            var hotSpells = playerData.description.hotSpells;

            // The second pass covers only slots that have both a scroll entry and a widget, and
            // its visibility overrides the first pass: a slot whose count is zero or less is
            // hidden, and any other slot is shown.
            for (var i = 0; (i < hotSpells.scrolls.Count) && (i < _quickScrollWidgets.Count); ++i)
            {
                var qsWidget = _quickScrollWidgets[i];
                if (qsWidget == null) continue;

                qsWidget.setScroll(hotSpells.scrolls[i], false);

                if (0 >= qsWidget.scrollsCount)
                {
                    qsWidget.Visible = false;
                    continue;
                }

                qsWidget.Visible = true;
                qsWidget.updateScrollsCountText();
            }
        }

        public void select(uint itemScrollId)
        {
            // Selects the first slot that holds this item id; other slots are not deselected here,
            // and a missing slot is only logged.
            var scrollWidget = _quickScrollWidgets.Find(
                (SpellbookQuickScrollWidget qsWidget) =>
                {
                    return qsWidget != null && qsWidget.scrollItemId == itemScrollId;
                }
            );
            if (scrollWidget != null)
            {
                scrollWidget.isSelected = true;
            }
            else
            {
                _log.Error("Can't find hotscroll for ability itemId={0}", itemScrollId);
            }
        }

        public void deselect()
        {
            foreach (var qsWidget in _quickScrollWidgets)
            {
                if (qsWidget != null) qsWidget.isSelected = false;
            }
        }

        public void setCooldownInfo(uint abilityId, int cdRounds)
        {
            if (_quickScrollWidgets != null)
            {
                // Only the first slot whose ability id matches gets the cooldown.
                var scrollWidget = _quickScrollWidgets.Find(
                    (SpellbookQuickScrollWidget qsWidget) =>
                    {
                        return qsWidget != null && qsWidget.scrollAbility != null 
                            && abilityId == qsWidget.scrollAbility.id;
                    }
                );
                if (scrollWidget != null)
                {
                    scrollWidget.scrollCooldown = cdRounds;
                }
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public void onQuickScrollClick(int index)
        {
            // Out-of-range indices are ignored.
            if (0 <= index && index < _quickScrollWidgets.Count)
            {
                onQuickScrollClick(_quickScrollWidgets[index]);
            }
        }

        public void onQuickScrollClick(SpellbookQuickScrollWidget sender)
        {
            if (!Enabled) return;

            // Clicks are ignored while the slot is cooling down or has no scrolls left, or when no
            // arena is attached.
            if (sender == null || 0 < sender.scrollCooldown 
                || _arenaForm == null || null == _arenaForm.arena || 0 >= sender.scrollsCount) return;        

            var session = GameCore.getSession();
            RPG.AbilityBase abil = sender.scrollAbility;
            if (abil == null || session == null) return;

            // A selected slot is toggled off through the arena helper; an unselected slot becomes
            // the active scroll with its ability and item id.
            if (sender.isSelected)
            {
                _arenaForm.arena.hotSpellPanelHelper.tryDeselectActiveScroll();
            }
            else
            {
                _arenaForm.arena.hotSpellPanelHelper.setActiveScroll(abil, sender.scrollItemId);
            }

        }

        public void setEnabled(bool setEnabled)
        {
            Enabled = setEnabled;
            // The shadow overlay is shown exactly when the panel is disabled.
            _disabledShadow.Visible = ! Enabled;
        }

        public void removeCooldowns()
        {
            _quickScrollWidgets.ForEach((SpellbookQuickScrollWidget qsWidget) =>
            {
                if (qsWidget != null) qsWidget.scrollCooldown = 0;
            });
        }

        public void overrideScrollsCount(uint scrollId, uint count)
        {
            // Inserts or overwrites the count for this scroll id.
            if (_overrideScrollsCount.ContainsKey(scrollId))
            {
                _overrideScrollsCount[scrollId] = count;
            }
            else
            {
                _overrideScrollsCount.Add(scrollId, count);
            }
            // Repopulating goes through the arena form's hot scroll panel and is skipped when no
            // arena form is set.
            if (_arenaForm != null && _arenaForm.hotScrollPanel != null)
            {
                _arenaForm.hotScrollPanel.populateHotScrolls();
                _arenaForm.hotScrollPanel.Invalidate();
            }
        }

        public bool isOverrideScrollsCount(uint scrollId, out uint count)
        {
            return _overrideScrollsCount.TryGetValue(scrollId, out count);
        }

        public void setBattleRound(int battleRound)
        {
            var session = GameCore.getSession();
            foreach (var widget in _quickScrollWidgets)
            {
                // Empty slots and slots without an ability are skipped.
                if (widget == null || !widget.isHasItem || widget.scrollAbility == null)
                {
                    continue;
                }

                // A slot counts as on start cooldown while the round is at most the larger of the
                // global PvP start cooldown and the ability's own start cooldown: with 2 and 3,
                // rounds up to 3 are on cooldown and round 4 is not.
                var cdOffValue = Math.Max(session.baseCoefficients.globalStartSpellCooldownForPvp, (int)widget.scrollAbility.startCooldown);
                widget.cooldownOnBattleStart = (cdOffValue) >= battleRound;
            }
        }
    }

    /// <summary>
    /// Hot scroll panel with one row of 6 slots; it calls Reset itself because the base constructor
    /// skips Reset for subclasses.
    /// </summary>
    public sealed class HotScrollsWidget1 : HotScrollsWidget
    {
        public const string TypeName = "hotScrollWidget1";
        public HotScrollsWidget1()
            : base(1)
        {
            Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }
    }

    /// <summary>
    /// Hot scroll panel with two rows of 12 slots; it calls Reset itself for the same reason.
    /// </summary>
    public sealed class HotScrollsWidget2 : HotScrollsWidget
    {
        public const string TypeName = "hotScrollWidget2";
        public HotScrollsWidget2()
            : base(2)
        {
            Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }
    }

    /// <summary>
    /// Hot scroll panel with three rows of 18 slots; it calls Reset itself for the same reason.
    /// </summary>
    public sealed class HotScrollsWidget3 : HotScrollsWidget
    {
        public const string TypeName = "hotScrollWidget3";
        public HotScrollsWidget3()
            : base(3)
        {
            Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }
    }
}
