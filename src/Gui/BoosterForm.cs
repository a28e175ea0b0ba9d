/*
 * Plays a timed reveal of up to three creatures from an opened booster item, then offers closing,
 * opening the next booster or buying one. run fills a queue of sleep and reveal states and gives
 * the first to a finite state automaton. OnUpdate calls updateForm every frame, which starts the
 * next queued state once the automaton finishes and then steps it. Each reveal state calls back
 * into _openCreatureSlot, which fills a slot widget and posts a chat line; the third reveal also
 * plays the sound and effect and sets up the buttons. OnBindWidget collects the slot widgets by
 * name before run uses them.
 */
using System.Collections.Generic;
using Graphics;
using Logic;
using Loot;
using Shared.FSA;
using UnityEngine;

namespace Gui
{
    public sealed class BoosterForm : Form
    {
        public const string TypeName = "BoosterForm";
        /// <summary>
        /// Slot widgets are named with this prefix followed by their index, such as creatureSlot0
        /// to creatureSlot2, and OnBindWidget parses the suffix.
        /// </summary>
        private const string BOOSTER_SLOT_WIDGET_PREFIX = "creatureSlot";

        [BindWidget("boosterCaptionText")] private RichTextWidget _boosterCaptionText;
        [BindWidget("boosterTextText")] private RichTextWidget _boosterTextText;
        /// <summary>
        /// Filled by OnBindWidget at the index taken from the widget name; it has three entries, so
        /// only names ending in 0, 1 or 2 fit.
        /// </summary>
        private BoosterCreatureWidget[] _boosterWidgets = new BoosterCreatureWidget[3];
        [BindWidget("globalCloseBtn")] private ButtonWidget _boosterFormCloseBtn;
        [BindWidget("boosterFormCloseBtn2")] private ButtonWidget _boosterFormCloseBtn2;
        [BindWidget("effect")] private ParticleEmitterWidget _effect;
        /// <summary>
        /// Created anew on each run with this form as its owner, which StateOpenCreature casts back
        /// to reach _openCreatureSlot.
        /// </summary>
        private FiniteStateAutomaton _fsa;
        private ShowBoosterFormTask _task;
        /// <summary>
        /// States not yet handed to the automaton; isCanClose reports whether this is empty.
        /// </summary>
        private Queue<StateBase> _queueOfStates = new Queue<StateBase>(16);

        /// <summary>
        /// One revealed creature: its id and how many were granted.
        /// </summary>
        public struct BoosterCreature
        {
            public readonly uint creatureId;
            public readonly int count;

            public BoosterCreature(uint creatureId, int count)
            {
                this.creatureId = creatureId;
                this.count = count;
            }
        }

        public BoosterForm()
        {
            Reset();
        }

        #region public static methods

        public static BoosterForm show()
        {
            var boosterForm = Manager.Singleton.ActivateForm(TypeName, true) as BoosterForm;

            return boosterForm;
        }

        #endregion

        public void close()
        {
            Manager.Singleton.DeactivateForm(GetTypeName());
        }

        /// <summary>
        /// Resets the form for a task and schedules the reveal. For three creatures the queue
        /// becomes sleep 0.75, open slot 0, sleep 0.75, open slot 1, sleep 1.6, open slot 2. The
        /// first sleep is dequeued at once, leaving five entries for updateForm. With fewer
        /// creatures the later entries are left out.
        /// </summary>
        internal void run(ShowBoosterFormTask task)
        {
            _task = task;
            
            if (_boosterCaptionText != null)
            {
                ItemDesc itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(task.itemId);
                if (itemDesc != null)
                {
                    _boosterCaptionText.Format(itemDesc.name);
                }
            }
            if (_boosterTextText != null)
            {
                _boosterTextText.TextId = "BoosterForm_Text";
            }
            
            foreach (BoosterCreatureWidget boosterCreatureWidget in _boosterWidgets)
            {
                // Sets every slot to uint.MaxValue with a count of zero, so nothing from an
                // earlier booster shows before its reveal.
                boosterCreatureWidget.setCreature(uint.MaxValue, 0);
            }

            // Both close buttons stay hidden during the reveal; _openCreatureSlot shows them only
            // when slot 2 opens.
            if (_boosterFormCloseBtn != null)
            {
                _boosterFormCloseBtn.Visible = false;
            }
            if (_boosterFormCloseBtn2 != null)
            {
                _boosterFormCloseBtn2.Visible = false;
            }

            _fsa = new FiniteStateAutomaton(this);
            _queueOfStates.Enqueue(new StateSleep(new StateSleep.StateParams(0.75f)));

            if (0 < task.boosterCreatures.Count)
            {
                _queueOfStates.Enqueue(new StateOpenCreature(task.boosterCreatures[0], 0));
                _queueOfStates.Enqueue(new StateSleep(new StateSleep.StateParams(0.75f)));
            }

            if (1 < task.boosterCreatures.Count)
            {
                _queueOfStates.Enqueue(new StateOpenCreature(task.boosterCreatures[1], 1));
                _queueOfStates.Enqueue(new StateSleep(new StateSleep.StateParams(1.6)));
            }

            if (2 < task.boosterCreatures.Count)
            {
                _queueOfStates.Enqueue(new StateOpenCreature(task.boosterCreatures[2], 2));
            }

            _fsa.setState(_queueOfStates.Dequeue());
        }

        public class StateOpenCreature : StateBase
        {
            private readonly BoosterCreature _creature;
            private readonly uint _slotNumber;


            public StateOpenCreature(BoosterCreature creature, uint slotNumber)
            {
                _creature = creature;
                _slotNumber = slotNumber;
            }

            /// <summary>
            /// Does its work in one step and terminates, which lets updateForm dequeue the next
            /// state on its following call.
            /// </summary>
            public override StateResult onStateWorking(FiniteStateAutomaton fsa)
            {
                BoosterForm boosterForm = fsa.owner as BoosterForm;
                if (boosterForm != null)
                    boosterForm._openCreatureSlot(_creature, _slotNumber);
                return StateResult.Terminate;
            }

            public override string getStateName()
            {
                return "OpenBooster";
            }
        }

        /// <summary>
        /// True once the last queued state has been handed to the automaton; the button handlers do
        /// nothing before that, so the reveal can't be cut short.
        /// </summary>
        public bool isCanClose
        {
            get
            {
                return 0 == _queueOfStates.Count;
            }
        }

        /// <summary>
        /// Must be called each frame after run. When the current state has finished, the next one
        /// is set before stepping, so a new state gets its first step in the same frame it is
        /// picked up.
        /// </summary>
        public void updateForm()
        {
            if (_fsa.isFinished && 0 < _queueOfStates.Count)
            {
                _fsa.setState(_queueOfStates.Dequeue());
            }

            _fsa.step();
        }

        /// <summary>
        /// Shows the creature in its slot and announces it in chat. Slot 2 is the last reveal, so
        /// it also plays the opening sound and particle effect and prepares the buttons. For the
        /// full booster item the global close button appears, and the text and second button show
        /// how many boosters remain with a 'more' label. When none remain, they show the premium
        /// price instead, and the button is disabled if there is no shop entry. The second button
        /// becomes visible for every item.
        /// </summary>
        void _openCreatureSlot(BoosterCreature creature, uint slotNumber)
        {
            if (slotNumber < _boosterWidgets.Length)
            {
                _boosterWidgets[slotNumber].setCreature(creature.creatureId, creature.count);

                openCreatureSlot(creature.creatureId, creature.count);
            }
            
            if (slotNumber == 2)
            {
                Audio.SoundManager.Singleton.PlaySound("booster_opened");
                if (_effect != null)
                {
                    _effect.StartEffectEx();
                }
                
                if (_task.itemId == GameCore.getSession().baseCoefficients.fullBoosterItemId)
                {
                    if (_boosterFormCloseBtn != null && !_boosterFormCloseBtn.Visible)
                    {
                        _boosterFormCloseBtn.Visible = true;
                    }
                    if (_boosterTextText != null)
                    {
                        if (_task.fullBoosterRest > 0)
                        {
                            _boosterTextText.TextId = "BoosterForm_Rest";
                            _boosterTextText.Format(_task.fullBoosterRest);
                        }
                        else
                        {
                            _boosterTextText.TextId = "BoosterForm_Text";
                        }
                    }
                    if (_boosterFormCloseBtn2 != null)
                    {
                        if (_task.fullBoosterRest > 0)
                        {
                            _boosterFormCloseBtn2.TextId = "BoosterForm_ButtonMoreText";
                        }
                        else
                        {
                            var shopItem = ShopHelper.getPremiumShopItem(GameCore.getSession().baseCoefficients.fullBoosterItemId);
                            if (shopItem != null)
                            {
                                _boosterFormCloseBtn2.TextId = "BoosterForm_ButtonBuyText";
                                _boosterFormCloseBtn2.Format(shopItem.actualPrice);
                            }
                            else
                            {
                                _boosterFormCloseBtn2.Enabled = false;
                            }
                        }
                    }
                }
                if (_boosterFormCloseBtn2 != null && !_boosterFormCloseBtn2.Visible)
                {
                    _boosterFormCloseBtn2.Visible = true;
                }
            }
        }

        /// <summary>
        /// Posts a 'creature added' line to the adventure panel chat when count is positive; for
        /// example, creature 12 uses the name key army_unit_12_name. Nothing is posted if the panel
        /// form isn't found.
        /// </summary>
        public static void openCreatureSlot(uint creatureId, int count)
        {
            if (count > 0)
            {
                string s = Common.TextManager.Singleton.ParseAndFormat(
                    "MESSAGE_TYPE_CREATURE_ADDED",
                    "army_unit_" + creatureId.ToString() + "_name",
                    Mathf.Abs(count));
                var adventurePanel = Manager.Singleton.FindForm("AdventurePanel") as AdventurePanel;
                if (adventurePanel != null)
                {
                    adventurePanel.chatWidget.AddItem(0, s);
                }
            }
        }

        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);
            // A child named creatureSlot1 yields the suffix 1 and is stored in _boosterWidgets[1];
            // a non-numeric suffix makes int.Parse throw.
            if (theChild.Name.StartsWith(BOOSTER_SLOT_WIDGET_PREFIX))
            {
                var slotNumberStr = theChild.Name.Substring(BOOSTER_SLOT_WIDGET_PREFIX.Length);
                var i = int.Parse(slotNumberStr);
                _boosterWidgets[i] = theChild as BoosterCreatureWidget;
            }
        }
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            switch (theEvent)
            {
                case ButtonEvent.Click:
                    // The global close button closes the form only after the state queue has
                    // drained.
                    if (theButton == _boosterFormCloseBtn)
                    {
                        if (isCanClose)
                        {
                            close();
                        }
                    }
                    else if (theButton == _boosterFormCloseBtn2)
                    {
                        if (isCanClose)
                        {
                            // For the full booster item, the second button opens the next booster
                            // from inventory when some remain. When none remain, it queues a
                            // one-item premium purchase task. In both cases the current task is
                            // removed rather than the form being closed here. For any other item
                            // the button just closes the form.
                            if (_task.itemId == GameCore.getSession().baseCoefficients.fullBoosterItemId)
                            {
                                if (_task.fullBoosterRest > 0)
                                {
                                    var session = GameCore.getSession();
                                    if (session != null && session.serverLocation != null)
                                    {
                                        session.serverLocation.useInventoryItem(_task.itemId);
                                    }
                                }
                                else
                                {
                                    var session = GameCore.getSession();
                                    if (session != null && session.itemsCollection != null)
                                    {
                                        var itemDesc = session.itemsCollection.getItemDefaults(_task.itemId);
                                        var shopItem = ShopHelper.getPremiumShopItem(_task.itemId);
                                        if (itemDesc != null && shopItem != null)
                                        {
                                            var simpleItemTradingTask = new SimpleItemMallTradeTask();
                                            session.addTask(simpleItemTradingTask);
                                            simpleItemTradingTask.itemDesc = itemDesc;
                                            simpleItemTradingTask.shopItem = shopItem;
                                            simpleItemTradingTask.count = 1;
                                        }
                                    }
                                }
                                _task.removeTask();
                            }
                            else
                            {
                                close();
                            }
                        }
                    }

                    break;
            }
        }
        /// <summary>
        /// Advances the reveal each frame through updateForm.
        /// </summary>
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            updateForm();
        }
        public override string GetTypeName()
        {
            return TypeName;
        }
    }
}
