/*
 * Shows a quest journal that opens and closes as a toggle and keeps the open instance in the
 * static _form. updateInfo rebuilds the list each time: active quests first, sorted with
 * activeQuestsSort, then finished quests gathered from the history with a count for each.
 * _itemQuests links each list item to its quest uid, and selection events go through it to
 * _showQuest. _showQuest fills the name, text and goal panels and records the quest in the static
 * _seenQuests, which outlives the form and decides which items blink. OnDeactivate clears the item
 * map and the static reference, so the next Show builds a fresh form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common;
using Logic;
using SharedTypes;
using UnityEngine;

namespace Gui
{
    /// <summary>
    /// The quest journal (the J key, the journal button of AdventurePanel): the hero's active quests (in the order of
    /// activeQuestsSort, the order that the "quest N" chat command counts in), then the finished ones, one
    /// QuestListItemWidget each; the selected quest's name, text and goals (its counters) beside the list.
    /// LogicSession.updateQuestsInfo refreshes it (updateInfo) when the quests change.
    /// </summary>
    public sealed class QuestJournalForm : Form
    {
        /// <summary>
        /// The layout name passed to Manager.ActivateForm in Show and returned by GetTypeName.
        /// </summary>
        public const string TypeName = "QuestJournalForm";

        private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(QuestJournalForm));

        /// <summary>The quests that the player has looked at in the journal (the others blink).</summary>
        private static readonly HashSet<uint> _seenQuests = new HashSet<uint>();

        /// <summary>
        /// The one open journal. Show sets it, and OnDeactivate clears it only when it still points
        /// to this instance. Show's open-or-close check depends on it.
        /// </summary>
        private static QuestJournalForm _form;

        [BindWidget("questList")]
        private ListViewWidget _questList = null;
        [BindWidget("questName")]
        private RichTextWidget _questName = null;
        [BindWidget("questDesc")]
        private RichTextWidget _questDesc = null;
        [BindWidget("questGoals")]
        private RichTextWidget _questGoals = null;
        [BindWidget("emptyText")]
        private RichTextWidget _emptyText = null;
        [BindWidget("globalCloseBtn")]
        private ButtonWidget _closeBtn = null;

        /// <summary>
        /// Rebuilt on every updateInfo and emptied on deactivation. The selection handler and the
        /// final selection in updateInfo read quest uids from it.
        /// </summary>
        private readonly Dictionary<ListViewItemWidget, uint> _itemQuests = new Dictionary<ListViewItemWidget, uint>();
        /// <summary>
        /// uint.MaxValue means nothing is selected. The value survives updateInfo, so the same
        /// quest is picked again if it is still listed.
        /// </summary>
        private uint _selectedQuest = uint.MaxValue;

        public QuestJournalForm()
        {
            if (GetType() == typeof(QuestJournalForm))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Clone()
        {
            // Makes a fresh instance and copies this one's state into it through Copy.
            return new QuestJournalForm().Copy(this);
        }

        #region static

        /// <summary>The open journal (null: closed).</summary>
        public static QuestJournalForm Form
        {
            get { return _form; }
        }

        /// <summary>Opens the journal, or closes it when it is open.</summary>
        public static QuestJournalForm Show()
        {
            // A second Show while the journal is open closes it and returns null, so a null return
            // does not always mean a failure.
            if (_form != null)
            {
                _form.close();
                return null;
            }
            // The cast gives null when no form comes back or the form is of another type; that
            // case is logged below.
            _form = Manager.Singleton.ActivateForm(TypeName, true) as QuestJournalForm;
            if (_form == null)
            {
                _Log.Error("QuestJournalForm: create failure");
                return null;
            }
            _form.updateInfo();
            return _form;
        }

        public static void Close()
        {
            if (_form != null)
            {
                _form.close();
            }
        }

        /// <summary>
        /// The order of the active quests: the main (primary) quests first, then the easier ones, then the older
        /// ones; the quest id last, so that the order is always the same.
        /// </summary>
        public static int activeQuestsSort(ActiveQuestDescription a, ActiveQuestDescription b)
        {
            // The same reference compares equal, and null entries sort after every non-null one.
            if (ReferenceEquals(a, b))
            {
                return 0;
            }
            if (a == null)
            {
                return 1;
            }
            if (b == null)
            {
                return -1;
            }
            // A quest with no template counts as not primary and gets difficulty uint.MaxValue, so
            // it sorts after the known quests of its group. Example: a primary quest with
            // difficulty 3 comes before a non-primary one with difficulty 1. Two non-primary
            // quests with difficulty 2 are ordered by the earlier startTime.
            CQuest qa = _findQuest(a.UID);
            CQuest qb = _findQuest(b.UID);
            bool primaryA = qa != null && qa.IsPrimary();
            bool primaryB = qb != null && qb.IsPrimary();
            if (primaryA != primaryB)
            {
                return primaryA ? -1 : 1;
            }
            uint difficultyA = qa != null ? qa.Difficulty : uint.MaxValue;
            uint difficultyB = qb != null ? qb.Difficulty : uint.MaxValue;
            int result = difficultyA.CompareTo(difficultyB);
            if (result == 0)
            {
                result = a.startTime.CompareTo(b.startTime);
            }
            if (result == 0)
            {
                result = a.UID.CompareTo(b.UID);
            }
            return result;
        }

        private static CQuest _findQuest(uint questUid)
        {
            LogicSession session = GameCore.getSession();
            // Returns null when there is no session or no quest templates, and the callers treat
            // that as an unknown quest.
            return (session != null && session.questTemplates != null) ? session.questTemplates.Find(questUid) : null;
        }

        #endregion

        public override void OnActivate()
        {
            base.OnActivate();
            if (_questList != null)
            {
                // The listener is attached on activation and detached in OnDeactivate, so a closed
                // journal gets no list events.
                _questList.Listener = _onListViewEvent;
            }
        }

        public override void OnDeactivate()
        {
            if (_questList != null)
            {
                _questList.Listener = null;
            }
            _itemQuests.Clear();
            if (_form == this)
            {
                _form = null;
            }
            base.OnDeactivate();
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(this);
        }

        /// <summary>Fills the list again from the hero's quests; keeps the selected quest when it is still there.</summary>
        public void updateInfo()
        {
            LogicSession session = GameCore.getSession();
            // Does nothing when there is no session, no player data or no bound list widget.
            if (session == null || session.playerData == null || _questList == null)
            {
                return;
            }

            _questList.RemoveAllItems();
            _itemQuests.Clear();
            ListViewItemWidget toSelect = null;
            ListViewItemWidget first = null;

            List<ActiveQuestDescription> active = session.playerData.getActiveQuestsInfo();
            // Sorts the list that getActiveQuestsInfo returned, in place.
            active.Sort(activeQuestsSort);
            HashSet<uint> activeIds = new HashSet<uint>();
            foreach (ActiveQuestDescription desc in active)
            {
                CQuest quest = desc != null ? _findQuest(desc.UID) : null;
                if (quest == null)
                {
                    // An active quest with no template is skipped and is not added to activeIds.
                    continue;
                }
                // activeIds lets the history loop skip quests that are active again, so such a
                // quest appears once, as active.
                activeIds.Add(desc.UID);
                // Active items always show count 1. They blink until the player has selected them
                // once.
                ListViewItemWidget item = _addItem(quest, true, desc.isComplete, 1, !_seenQuests.Contains(desc.UID));
                // The first added item is the fallback selection when the previously selected
                // quest is gone.
                first = first ?? item;
                if (desc.UID == _selectedQuest)
                {
                    toSelect = item;
                }
            }

            // the finished quests: each once, with how many times it was done
            Dictionary<uint, uint> doneCounts = new Dictionary<uint, uint>();
            // doneOrder keeps the order in which each quest first appears in the history, and
            // doneCounts holds how often it was completed. Example: completed entries A, B, A give
            // item A with count 2, then B with count 1.
            List<uint> doneOrder = new List<uint>();
            foreach (ArchiveQuest archive in session.playerData.getHistoryQuestsInfo())
            {
                // Null entries, unfinished entries and quests that are active now do not count.
                if (archive == null || !archive.completed || activeIds.Contains(archive.UID))
                {
                    continue;
                }
                uint count;
                if (doneCounts.TryGetValue(archive.UID, out count))
                {
                    doneCounts[archive.UID] = count + 1;
                }
                else
                {
                    doneCounts[archive.UID] = 1;
                    doneOrder.Add(archive.UID);
                }
            }
            foreach (uint questUid in doneOrder)
            {
                CQuest quest = _findQuest(questUid);
                if (quest == null)
                {
                    continue;
                }
                // Finished items never blink.
                ListViewItemWidget item = _addItem(quest, false, true, doneCounts[questUid], false);
                first = first ?? item;
                if (questUid == _selectedQuest)
                {
                    toSelect = item;
                }
            }

            // Called once, after all items have been added.
            _questList.InvalidateBound();
            if (_emptyText != null)
            {
                // The empty-list text shows only when neither loop added an item.
                _emptyText.Visible = first == null;
            }

            // Keeps the previous quest if it is still listed, else falls back to the first item.
            // With no items, uint.MaxValue clears the detail panels.
            toSelect = toSelect ?? first;
            _questList.SelectedItem = toSelect;
            if (toSelect != null)
            {
                _questList.EnsureVisible(toSelect);
            }
            // The lookup cannot miss, because every list item was added through _addItem, which
            // records it in _itemQuests.
            _showQuest(toSelect != null ? _itemQuests[toSelect] : uint.MaxValue);
        }

        private ListViewItemWidget _addItem(CQuest quest, bool isActive, bool isComplete, uint count, bool blinking)
        {
            QuestListItemWidget item = new QuestListItemWidget();
            item.init(quest, isActive, isComplete, count, blinking);
            _questList.AddItem(item, false);
            _itemQuests[item] = quest.UID;
            return item;
        }

        private void _onListViewEvent(ListViewWidget theWidget, ListViewEvent theEvent, ListViewItemWidget theItem, object theParam)
        {
            uint questUid;
            // Reacts only to selection changes on items this form created.
            if (theEvent == ListViewEvent.Selchanged && theItem != null && _itemQuests.TryGetValue(theItem, out questUid))
            {
                // Read before _showQuest, because _showQuest adds the quest to _seenQuests.
                bool wasSeen = _seenQuests.Contains(questUid);
                _showQuest(questUid);
                QuestListItemWidget item = theItem as QuestListItemWidget;
                LogicSession session = GameCore.getSession();
                ActiveQuestDescription active = (session != null && session.playerData != null) ? session.playerData.getActiveQuestDesc(questUid) : null;
                CQuest quest = _findQuest(questUid);
                // Only active quests are set up again, since finished items never blink.
                if (!wasSeen && item != null && active != null && quest != null)
                {
                    // seen now: it stops blinking
                    item.init(quest, true, active.isComplete, 1, false);
                }
            }
        }

        /// <summary>Shows the quest's name, text and goals (uint.MaxValue: nothing).</summary>
        private void _showQuest(uint questUid)
        {
            // Stored even when it is uint.MaxValue, so updateInfo later restores no selection.
            _selectedQuest = questUid;
            CQuest quest = questUid != uint.MaxValue ? _findQuest(questUid) : null;
            if (quest == null)
            {
                _setText(_questName, string.Empty);
                _setText(_questDesc, string.Empty);
                _setText(_questGoals, string.Empty);
                return;
            }
            // A quest counts as seen only when its template exists.
            _seenQuests.Add(questUid);

            _setText(_questName, TextManager.Singleton.GetText(quest.NameLabel));
            _setText(_questDesc, TextManager.Singleton.GetText(quest.DescLabel));

            StringBuilder goals = new StringBuilder();
            LogicSession session = GameCore.getSession();
            ActiveQuestDescription active = (session != null && session.playerData != null) ? session.playerData.getActiveQuestDesc(questUid) : null;
            // Each counter of an active quest gives one goal line, with the value capped at
            // checkValue. Example: value 7 with checkValue 5 is passed as 5 and 5. An active quest
            // without counters shows no goals, and a quest that is no longer active shows
            // QJ_QuestFinished.
            if (active != null && active.counters != null)
            {
                foreach (QuestCounter counter in active.counters)
                {
                    if (counter == null)
                    {
                        continue;
                    }
                    if (goals.Length > 0)
                    {
                        goals.Append('\n');
                    }
                    goals.Append(TextManager.Singleton.ParseAndFormat(counter.isDone ? "QJ_QuestGoalDone" : "QJ_QuestGoal",
                        TextManager.Singleton.GetText(counter.name), Math.Min(counter.value, counter.checkValue), counter.checkValue));
                }
            }
            else if (active == null)
            {
                goals.Append(TextManager.Singleton.GetText("QJ_QuestFinished"));
            }
            _setText(_questGoals, goals.ToString());
        }

        /// <summary>
        /// Skips widgets that are not bound in the layout.
        /// </summary>
        private static void _setText(RichTextWidget theWidget, string theText)
        {
            if (theWidget != null)
            {
                theWidget.Text = theText;
            }
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            // The base class handles the event first, and a click on the close button then closes
            // the journal.
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent == ButtonEvent.Click && theButton == _closeBtn)
            {
                close();
            }
        }

        public override void KeyDown(KeyCode key)
        {
            // Escape closes the journal and is not passed on to the base class.
            if (key == KeyCode.Escape)
            {
                close();
                return;
            }
            base.KeyDown(key);
        }
    }
}
