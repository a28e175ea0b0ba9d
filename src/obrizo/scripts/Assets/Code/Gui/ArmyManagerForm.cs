/*
 * Runs the army manager window: one panel lists reserve units by race tab, plus graveyard (Sklep)
 * and tavern tabs, and another panel shows the five stack slots of either the field army or the
 * garrison. Data comes from the session's hero description into local caches through
 * _checkDifference and _fillTempData, and updateData rebuilds both panels from those caches.
 * Drags, double clicks and the count dialog first edit the cached stacks and reserve, then
 * updateData redraws and _sendArmyUpdate or the resurrect and feed calls hand the change to the
 * session. Static fields keep the open instance, the tab, the selection, scroll offsets and the
 * unit history from one opening to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Common;
using Goto;
using Gui.Interfaces;

namespace Gui
{
    /// <summary>
    /// Implements IMouseEventsSubscriber only to hide the unit info panel on mouse down, and
    /// IDragDropRuler to decide which drags may start, which widgets accept a drop and what a
    /// finished drag changes.
    /// </summary>
    public class ArmyManagerForm : Form, IMouseEventsSubscriber, IDragDropRuler
    {
        /// <summary>
        /// Holds the StoreUnitWidget children of the selected tab; _fillStore clears and refills
        /// it, and its Origin is driven by the saved scroll offset of that tab.
        /// </summary>
        [BindWidget("unitsStorePanel")]
        protected PanelWidget _storePanel = null;

        /// <summary>
        /// Holds one big StoreUnitWidget per stack slot, added in slot order by _fillStacks, so a
        /// child's position in this panel equals its stack index.
        /// </summary>
        [BindWidget("armyPanel")]
        protected PanelWidget _armyPanel = null;

        [BindWidget("unitsStoreScroll")]
        protected ScrollBarWidget _storeScroll = null;

        [BindWidget("textForLockUnit")]
        protected RichTextWidget _textForLockUnit;

        [BindWidget("army_tab")]
        protected ButtonWidget _armyTabBtn;

        [BindWidget("garrison_tab")]
        protected ButtonWidget _garrisonTabBtn;

        /// <summary>
        /// Hidden template that _createStoreTab clones once per race; the clones are renamed with
        /// the tab id, so this template is never registered in _store_tabs.
        /// </summary>
        [BindWidget("store_tab_")]
        protected ButtonWidget _storeTabTemplateBtn;

        [BindWidget("leadershipGarrisonText")]
        protected RichTextWidget _leadershipGarrisonText;

        public const string TypeName = "ArmyManagerForm";
        public const string PLAYER_VAR_DONT_SHOW_GRAVEYARD_HELP = "showGraveyardHelp";
        protected static Common.Logger.Logger _Log = Common.Logger.Logger.@get(typeof(ArmyManagerForm));

        public enum ArmyType
        {
            Army = 0,
            Garrison
        }

        private enum StoreContainer
        {
            Unknown = 0,
            ReserveStore,
            Sklep,
            Tavern
        }

        const bool _bInverseOrder = false; //Развернуть порядок отображения рас варбанды.
        const bool _bShowInfoForUnknownUnits = true; 

        /// <summary>
        /// The tab id is appended to this prefix to form each tab's icon id, so the race tabs, the
        /// graveyard tab and the tavern tab each get their own icon.
        /// </summary>
        const string _ico_path = "textures/interface/army_manager/buster_ico_";

        /// <summary>
        /// Static, so the chosen tab survives closing the form; -1 makes the next updateData fall
        /// back to tab 0 and force a clean refill of the store panel.
        /// </summary>
        static int _selStoreTab = -1; // index вкладки в секции Store
        /// <summary>
        /// Creature id of the selected reserve unit; 0 means no store unit is selected, and it is
        /// cleared whenever an army slot is selected instead.
        /// </summary>
        static uint _selStoreUid = 0; // id юнита в вкладке Store
        /// <summary>
        /// Index of the selected army slot; uint.MaxValue means no slot is selected, and
        /// _fillStacks uses it to restore the selection after rebuilding.
        /// </summary>
        static uint _selArmyStackId = uint.MaxValue; // index стека в локальной армии
        /// <summary>
        /// Set in startDragging once DragManager accepts the drag and cleared in onDragResult, so a
        /// second start is ignored while a drag is running.
        /// </summary>
        private bool _bDragging = false;
        private bool _bShiftDeactivateDrag = false;

        /// <summary>
        /// Scroll offset of the store panel per tab id, filled once with zeros by
        /// _createScrollsData; _fillStore indexes it directly, so every tab id it is given must be
        /// a key here.
        /// </summary>
        static Dictionary<int, int> _scrollPos = new Dictionary<int, int>();

        const string storeTabPrefix = "store_tab_";
        const string storeTabTooltipPrefix = "AM_StoreTab_ToolTip_";

        /// <summary>
        /// Fixed tab ids for the graveyard and the tavern, stored next to the race ids in
        /// _store_tabs and _scrollPos; _fillStore and canStartDrag test for them to treat these
        /// tabs differently from race tabs.
        /// </summary>
        private int _graveyardTabId = 100; // Вкладка кладбища
        private int _tavernTabId = 101;
        /// <summary>
        /// Whether the graveyard button was enabled on the previous updateData; if it was and is
        /// now disabled, the form moves back to tab 0.
        /// </summary>
        private bool _lastGraveyardShown = false;
        /// <summary>
        /// Tab id to tab button, in the order _createStoreTabs adds them: sorted race ids first,
        /// then graveyard and tavern.
        /// </summary>
        private Dictionary<int, ButtonExWidget> _store_tabs = new Dictionary<int, ButtonExWidget>();

        protected Logic.LogicSession _session = GameCore.getSession();

        //PlayerDescription
        private Dictionary<uint, SharedTypes.ArmyStoreDescription> _creaturesStoreDict = new Dictionary<uint, SharedTypes.ArmyStoreDescription>();
        /// <summary>
        /// Reserve units as cached by _fillTempData: the dictionary serves lookups by creature id
        /// and the list keeps the order used for the history snapshot.
        /// </summary>
        private List<SharedTypes.ArmyStoreDescription> _creaturesStoreList = new List<SharedTypes.ArmyStoreDescription>();


        /// <summary>
        /// Sklep units cached the same way as the reserve; the graveyard tab lists them and
        /// resurrection moves counts from here into the reserve.
        /// </summary>
        private Dictionary<uint, SharedTypes.ArmyStoreDescription> _creaturesSklepDict = new Dictionary<uint, SharedTypes.ArmyStoreDescription>();
        private List<SharedTypes.ArmyStoreDescription> _creaturesSklepList = new List<SharedTypes.ArmyStoreDescription>();
        /// <summary>
        /// Tavern entries are units whose morale is below their tier's maximum, each with a count
        /// of 1; _fillTempData builds them and updateMorality prunes them.
        /// </summary>
        private List<SharedTypes.ArmyStoreDescription> _creaturesTavernList = new List<SharedTypes.ArmyStoreDescription>();
        private Dictionary<uint, SharedTypes.ArmyStoreDescription> _creaturesTavernDict = new Dictionary<uint, SharedTypes.ArmyStoreDescription>();

        /// <summary>
        /// Five entries each, created in _init and overwritten slot by slot in _fillTempData; every
        /// stack loop in the form walks exactly five indices.
        /// </summary>
        protected List<SharedTypes.StackDescription> _armyStacks = new List<SharedTypes.StackDescription>();
        protected List<SharedTypes.StackDescription> _garrissonStacks = new List<SharedTypes.StackDescription>();

        /// <summary>
        /// История юнитов в Варбанде
        /// </summary>
        private static List<SharedTypes.ArmyStoreDescription> _creaturesStoreListHistory = new List<SharedTypes.ArmyStoreDescription>();
        /// <summary>
        /// Static snapshots of the three cached lists, rewritten by _saveHistUnits after each local
        /// change and on deactivation, and compared by _hasUnitHistChanged.
        /// </summary>
        private static List<SharedTypes.ArmyStoreDescription> _creaturesSklepListHistory = new List<SharedTypes.ArmyStoreDescription>();
        private static List<SharedTypes.ArmyStoreDescription> _creaturesTavernListHistory = new List<SharedTypes.ArmyStoreDescription>();

        /// <summary>
        /// Static, so the history is first taken on the first difference check after the program
        /// starts, not on every opening.
        /// </summary>
        private static bool _bFirstDiff = true;

        /// <summary>
        /// Creature id flagged by setNewUnit; uint.MaxValue means none. It selects the first tab on
        /// opening, auto-opens that unit's info, and is cleared after each store fill.
        /// </summary>
        static uint _lastNewUnit = uint.MaxValue;

        /// <summary>
        /// Leadership value from the last cache refresh; _checkDifference compares it with the
        /// hero's current buffed leadership.
        /// </summary>
        private uint _leadershipPlayer;

        /// <summary>
        /// Raised after each change sent to the session; updateData(true) lowers it and skips its
        /// work while it stays above zero.
        /// </summary>
        protected uint _updateCounter = 0;

        /// <summary>
        /// True until the first updateData of this instance, which is the only pass that may switch
        /// to the race tab of a newly flagged unit.
        /// </summary>
        private bool _firstView = true;

        /// <summary>
        /// While true, a drop from the reserve fills the slot to its maximum at once instead of
        /// opening the count dialog.
        /// </summary>
        private bool _bAutoFullStack = true;

        /// <summary>
        /// The open count dialog, if any; unitCountListener reads its result when it deactivates
        /// and then clears this reference.
        /// </summary>
        private UnitCountForm _unitCountForm;

        [BindWidget("graveyard")]
        public  ButtonExWidget graveyardBtn { get; private set; }

        [BindWidget("tavern")]
        public ButtonExWidget tavernBtn { get; private set; }

        [BindWidget("army_unit_info")]
        public ArmyUnitInfoWidget unitInfoWidget { get; private set; }

        /// <summary>
        /// True while a form instance is open, because _form is set in Show and cleared in
        /// OnDeactivate.
        /// </summary>
        public static bool isShow
        {
            get { return null != _form; }
        }

        public delegate void onCloseAction(bool close);

        private onCloseAction _onCloseAction = null;

        public static ArmyManagerForm Form
        {
            get { return ArmyManagerForm._form; }
            private set { ArmyManagerForm._form = value; }
        }

        /// <summary>
        /// Backed by a static field, so the chosen army or garrison view persists across openings;
        /// the setter calls InvalidateData only when the value really changes.
        /// </summary>
        public ArmyType armyType
        {
            get { return ArmyManagerForm._armyType; }

            protected set
            {
                if (ArmyManagerForm._armyType != value)
                {
                    ArmyManagerForm._armyType = value;

                    InvalidateData();
                }
            }
        }

        static ArmyType _armyType = ArmyType.Army;

        /// <summary>
        /// Returns no listener and ignores assignments; the form only needs the mouse callbacks
        /// below.
        /// </summary>
        Gui.Interfaces.MouseListener IMouseEventsSubscriber.Listener
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Any mouse press hides the unit info panel unless the press lands inside it, and clears
        /// the info state of all unit widgets.
        /// </summary>
        void IMouseEventsSubscriber.MouseButtonDown(KeyCode theKey, Geom2d.Vector theWorldPos)
        {
            _tryHideUnitInfo(theWorldPos);
        }

        void IMouseEventsSubscriber.MouseButtonUp(KeyCode theKey, Geom2d.Vector theWorldPos)
        {
        }

        void IMouseEventsSubscriber.MouseButtonClick(KeyCode theKey, Geom2d.Vector theWorldPos, int theClickCount)
        {
        }

        /// <summary>
        /// While true, _fillStore returns at once, so the interim updateData calls inside
        /// _setStacksUnits do not rebuild the store panel between its steps.
        /// </summary>
        private bool freezeUpdateStore = false;

        private static ArmyManagerForm _form = null;

        /// <summary>
        /// Reset runs only for this exact type, so a derived form is left to do its own reset.
        /// </summary>
        public ArmyManagerForm()
        {
            if (GetType() == typeof(ArmyManagerForm))
            {
                Reset();
            }
        }

        /// <summary>
        /// Enumerates the unit widgets currently in the store panel, so it reflects the last
        /// _fillStore of the selected tab.
        /// </summary>
        public IEnumerable<StoreUnitWidget> unitWidgets
        {
            get { return _storePanel.FindWidgets<StoreUnitWidget>(); }
        }

        public static ArmyManagerForm Show(ArmyType iType)
        {
            return Show(iType, null);
        }

        /// <summary>
        /// Acts as a toggle: with no open form it activates one, sets the army type before _init so
        /// _fillStacks builds the right slots, and stores the close callback; with a form already
        /// open it closes it and returns null.
        /// </summary>
        public static ArmyManagerForm Show(ArmyType iType, onCloseAction action)
        {
            if (_form == null)
            {
                _form = Manager.Singleton.ActivateForm(TypeName, true) as ArmyManagerForm;
                _form.armyType = iType;
                _form._init();
                _form._onCloseAction = action;
                return _form;
            }
            _form.Close();
            return null;
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Subscribes to drag events, hero description updates and the info panel's visibility;
        /// OnDeactivate removes the same three handlers.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();

            DragManager.Singleton.Listener += OnDragManagerEvent;

            _session.heroDescUpdated += _onUpdateHeroDescription;

            unitInfoWidget.onVisibleEvent += _onVisibleUnitInfoWidget;
        }

        /// <summary>
        /// Prunes tavern entries that reached full morale, which already runs a full
        /// updateData(false); the following updateData(true) then only redraws if the difference
        /// check finds a change.
        /// </summary>
        private void _onUpdateHeroDescription()
        {
            updateMorality();
            updateData(true);
        }

        private string _delabelizate(string tag, params object[] list)
        {
            return TextManager.Singleton.ParseAndFormat(tag, list);
        }

        /// <summary>
        /// Creates the five placeholder stacks for each force before anything reads them, then
        /// builds the tab buttons and scroll data, then draws everything once.
        /// </summary>
        protected void _init()
        {
            for (int i = 0; i < 5; ++i)
            {
                _armyStacks.Add(new SharedTypes.StackDescription());
            }

            for (int i = 0; i < 5; ++i)
            {
                _garrissonStacks.Add(new SharedTypes.StackDescription());
            }
               
            _initControls();

            updateData(true);

            Invalidate();
        }

        /// <summary>
        /// Обновить данные на экране. вытащить из героя и проверить на отличия с последней выводимой информацией
        /// </summary>
        /// <param name="bCheckDifference">Обновлять только при обнаружении изменений</param>
        public void updateData(bool bCheckDifference)
        {
            // With a session but no hero description nothing is drawn; the error is logged and the
            // panels keep their last content.
            if (_session == null)
                return;

            if (_session.playerData.description == null)
            {
                _Log.ErrorA("Hero description is null in updateData");
                return;
            }


            // With bCheckDifference the counter swallows calls: at 2 the first call lowers it to 1
            // and returns, the next lowers it to 0 and goes on to the difference check.
            if (bCheckDifference)
            {
                if (_updateCounter > 0)
                    _updateCounter--;

                if (_updateCounter > 0)
                    return;

                if (!_checkDifference())
                    return;
            }

            // Button states are updated first, because the tab fallback below reads
            // graveyardBtn.Enabled.
            _checkGraveyard();
            _checkTavern();

            bool isTabButton = false;

            // No tab chosen yet, or the graveyard tab was open but its list is now empty: go to
            // tab 0, drop the store selection and force a clean refill.
            if (_selStoreTab < 0 || (_lastGraveyardShown && graveyardBtn.Enabled == false))
			{
				_selStoreTab = 0;
				_selStoreUid = 0;
				isTabButton = true;
			}

            // Only on the first pass, a unit flagged by setNewUnit switches the store to the tab
            // of that unit's race.
            if (_firstView)
            {
                if (_lastNewUnit != uint.MaxValue)
                {
                    var unit = getNewUnit();
                    if (unit != null)
                    {
                        _selStoreTab = (int)unit.race;
                    }
                }
            }
            _firstView = false;

            // Recorded after the fallback check, so the next call can detect the graveyard
            // becoming empty.
            _lastGraveyardShown = graveyardBtn.Enabled;

            // Both tabs are redrawn with updateForce, so panels refresh even when the selected tab
            // did not change.
            _selectStoreTab(_selStoreTab, true, isTabButton);

            _selectArmyTab(armyType, true, isTabButton);

            _correctTabsPosition();

            _checkSelectedUnitInfo();

            Manager.Singleton.InvalidateLayout();

            // A refresh can move or remove the widgets involved, so any running drag is stopped
            // and the count dialog is closed.
            DragManager.Singleton.Stop();
            UnitCountForm.Close();

            // The garrison tab is shown only when the hero's level reaches the PvP minimum from
            // the base coefficients.
            _garrisonTabBtn.Visible = GameCore.getSession().playerData.description.level >= BattleLogic1.BattleLogic.getBaseCoefficients().minPvPLevel;
        }

        /// <summary>
        /// Lays out the visible race tabs left to right from the first tab's position, each as wide
        /// as its text plus its icon plus 10, with a 2-pixel gap; e.g. a first tab 60 wide at X=10
        /// puts the second at X=72. Graveyard and tavern tabs keep their own positions.
        /// </summary>
        private void _correctTabsPosition()
        {
            bool first = true;

            Geom2d.Vector firstPos = new Geom2d.Vector();

            int count = 0;

            ButtonExWidget prevButton = null;

            foreach (var store_tab in _store_tabs)
            {
                if (first)
                {
                    first = false;
                    firstPos = store_tab.Value.Position;
                }

                // The graveyard tab is always visible here; every other tab depends on
                // _isEmptyRace.
                store_tab.Value.Visible = store_tab.Key == _graveyardTabId || !_isEmptyRace((Units.UnitRace)store_tab.Key);

                if (store_tab.Value.Visible 
                    && store_tab.Key != _graveyardTabId
                    && store_tab.Key != _tavernTabId)
                {
                    store_tab.Value.Width = store_tab.Value.GetTextSize().Width + store_tab.Value.Icon.Width + 10;
                    store_tab.Value.Position = firstPos;
                    // The first placed tab has no predecessor and count is 0, so it stays at the
                    // first tab's X; later tabs follow the previous tab's right edge.
                    store_tab.Value.X = (prevButton != null ? prevButton.X + prevButton.Width + 2 : store_tab.Value.X + count * (store_tab.Value.Width + 2));

                    count++;
                    prevButton = store_tab.Value;
                }
            }
        }

        /// <summary>
        /// Applies only when the info panel shows a resurrect or feed action: it stays visible only
        /// while that unit still has a positive count in the Sklep list, otherwise it is hidden.
        /// </summary>
        private void _checkSelectedUnitInfo()
        {
            if (unitInfoWidget.CurrentActionType == StoreUnitWidget.ActionType.NONE)
                return;

            bool needShow = false;

            var unitStore = _getStoreList(StoreContainer.Sklep);
            if (unitStore != null && unitStore.Count > 0)
            {
                foreach (var unit in unitStore)
                {
                    if (unit.creature_id == unitInfoWidget.unitDescription.uid && unit.count > 0)
                    {
                        needShow = true;
                        break;
                    }
                }
            }


            unitInfoWidget.Visible = needShow;
        }

        /// <summary>
        /// Проверить наличие изменений с предыдущим состоянием предметов и войнов в экипировке. 
        /// В случае изменений - обновляем кэше информацию
        /// </summary>
        /// <returns>true, если обновление нужно</returns>
        private bool _checkDifference()
        {
            // Without a session a redraw is always requested; otherwise leadership, both forces'
            // stacks, the reserve and the Sklep are compared with the caches, while tavern entries
            // are not compared.
            if (_session == null)
                return true;

            bool differenceFound = false;

            // проверяем лидерство
            differenceFound = !(_leadershipPlayer == _session.playerData.description.buffedLeadership(true));

            // проверяем статичные данные локальной рати
            differenceFound |= _checkArmyStacks();

            // проверяем данные склада
            differenceFound |= _checkStoreDifference(_creaturesStoreDict, _session.playerData.description.unitsStore.reserve);
            differenceFound |= _checkStoreDifference(_creaturesSklepDict, _session.playerData.description.unitsSklep.reserve);

            // Runs whether or not a difference was found; it must follow the comparisons, because
            // _checkStoreDifference removes matched entries from the cached dictionaries and this
            // rebuild restores them.
            _fillTempData();

            // Если был первый вызов UpdateDiff, то запомним состояние юнитов в варбанде и на кладбище, для корректной отработки
            if (_bFirstDiff)
            {
                // The history snapshot needs the caches filled above, so it is taken only after
                // _fillTempData on the first check.
                _saveHistUnits();
                _bFirstDiff = false;
            }

            // сообщить нужность обновления
            return differenceFound;
        }

        /// <summary>
        /// Reports a change if either the field army or the garrison differs; the garrison is
        /// compared only when the army shows no change.
        /// </summary>
        private bool _checkArmyStacks()
        {
            if (_checkArmyStacks(ArmyType.Army))
                return true;

            if (_checkArmyStacks(ArmyType.Garrison))
                return true;

            return false;
        }

        /// <summary>
        /// Compares creature id and count of the first five entries; the session's stack list must
        /// hold at least five entries.
        /// </summary>
        private bool _checkArmyStacks(ArmyType iType)
        {
            var data = _getArmyStacks(iType);
            var source = _getArmySourceData(iType);
            for (int i = 0; i < 5; i++)
            {
                SharedTypes.StackDescription dst = source[i];
                SharedTypes.StackDescription src = data[i];

                if (dst.creature_id != src.creature_id || dst.count != src.count)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A different entry count, an unknown creature or a different count means a change; each
        /// matched creature is removed from _dict, so the cache is emptied as it is checked.
        /// </summary>
        private bool _checkStoreDifference(Dictionary<uint, SharedTypes.ArmyStoreDescription> _dict, List<SharedTypes.ArmyStoreDescription> source)
        {
            if (source.Count != _dict.Count)
                return true;

            // проверяем статичные данные склада и рати
            foreach (var v in source)
            {
                SharedTypes.ArmyStoreDescription _d;
                if (!_dict.TryGetValue(v.creature_id, out _d))
                    return true;

                if (_d.count != v.count)
                    return true;

                _dict.Remove(v.creature_id);
            }
            if (_dict.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the session's own stack list for the given force, or null for any other value.
        /// </summary>
        protected List<SharedTypes.StackDescription> _getArmySourceData(ArmyType iType)
        {
            List<SharedTypes.StackDescription> theDataList = null;
            switch(iType)
            {
                case ArmyType.Army: theDataList = _session.playerData.description.activeArmyDescription.stacks; break; 
                case ArmyType.Garrison: theDataList = _session.playerData.description.garrisonArmyDescription.stacks; break; 
            }
            return theDataList;
        }

        /// <summary>
        /// Keys reach the base form, such as its closing shortcuts, only when no tutorial is
        /// running.
        /// </summary>
        public override void KeyDown(KeyCode key)
        {
            if (TutorialManager.Singleton.Started == false)
                base.KeyDown(key);
        }

        /// <summary>
        /// Local counterpart of _getArmySourceData: returns the cached five-slot list that the drag
        /// and count logic edits before sending it.
        /// </summary>
        protected List<SharedTypes.StackDescription> _getArmyStacks(ArmyType iType)
        {
            List<SharedTypes.StackDescription> theDataList = null;
            switch(iType)
            {
                case ArmyType.Army: theDataList = _armyStacks; break; 
                case ArmyType.Garrison: theDataList = _garrissonStacks; break; 
            }
            return theDataList;
        }



        /// <summary>
        /// Refreshes every cache from the hero description: leadership, five slots per force, and
        /// new description objects for each reserve and Sklep entry, so the local edits in
        /// _setStackUnitCount and _setResurrectFromSklep change these objects rather than the
        /// session's entries.
        /// </summary>
        private void _fillTempData()
        {
            // лидерство
            _leadershipPlayer = _session.playerData.description.buffedLeadership(true);

            // юниты в локальной рати
            var source = _getArmySourceData(ArmyType.Army);
            for(int i = 0;i < 5;i++)
                _armyStacks[i] = source[i];

            // юниты в гарнизоне
            source = _getArmySourceData(ArmyType.Garrison);
            for (int i = 0; i < 5; i++)
                _garrissonStacks[i] = source[i];

            // юниты на складе
            _creaturesStoreDict.Clear();
            _creaturesStoreList.Clear();
            foreach (SharedTypes.ArmyStoreDescription desc in _session.playerData.description.unitsStore.reserve)
            {
                SharedTypes.ArmyStoreDescription _d = new SharedTypes.ArmyStoreDescription(desc);
                _creaturesStoreDict[_d.creature_id] = _d;
                _creaturesStoreList.Add(_d);
            }

            // юниты в кладбище
            _creaturesSklepDict.Clear();
            _creaturesSklepList.Clear();
            foreach (SharedTypes.ArmyStoreDescription desc in _session.playerData.description.unitsSklep.reserve)
            {
                SharedTypes.ArmyStoreDescription _d = new SharedTypes.ArmyStoreDescription(desc);
                _creaturesSklepDict[_d.creature_id] = _d;
                _creaturesSklepList.Add(_d);
            }

            // юниты в таверне
            _creaturesTavernDict.Clear();
            _creaturesTavernList.Clear();
            var hero = _session.playerData.description;
            // Tavern entries come from the morale list instead of a store: a creature is listed
            // once, with count 1, while its morale is below the tier maximum after the hero's
            // morale modifier; unknown creature ids are skipped.
            foreach (var unitMoral in _session.playerData.description.listMoralCreatures.listMoral)
            {
                var unitDesc = DataStructs.ArmyUnit.getDescByCreatureId(unitMoral.creatureId);
                if (unitDesc != null)
                {
                    if (unitMoral.moral < Logic.BaseCoefficients.getMaxCreatureMoralByTier(unitDesc.tier, (float)hero.impacts.maxMoralAbsModifier))
                    {
                        SharedTypes.ArmyStoreDescription _d = new SharedTypes.ArmyStoreDescription(unitMoral.creatureId, 1);
                        _creaturesTavernDict[_d.creature_id] = _d;
                        _creaturesTavernList.Add(_d);
                    }
                }
            }

        }

        /// <summary>
        /// Rebuilds the five slot widgets of the current force; each slot's tier comes from its
        /// index and its limit from the buffed leadership of the army or garrison.
        /// </summary>
        private void _fillStacks()
        {
            // 1. очищаем все слоты
            _armyPanel.RemoveAllChilds();

            _armyPanel.InvalidateBound();
            _armyPanel.OnUpdateBound();

            if (_session == null)
                return;


            // 3. заполняем слоты
            int actualI = 0;

            var data = _getArmyStacks(armyType);

            int startPos = 8;
            int deltaPos = 11;

            string strVal = string.Empty;

            // Layout attributes on the panel override the default start and gap; e.g. with
            // startPos 8, gap 11 and widgets 100 wide the slots start at X = 8, 119, 230, 341,
            // 452.
            if (_armyPanel.GetAttribute("startPos", ref strVal))
            {
                startPos = int.Parse(strVal);
            }

            if (_armyPanel.GetAttribute("deltaPos", ref strVal))
            {
                deltaPos = int.Parse(strVal);
            }

            for (int i = 0; i < 5; ++i)
            {
                uint creatureUid = data[i].creature_id;
                uint count = data[i].count;

                StoreUnitWidget _item = new StoreUnitWidget(StoreUnitWidget.SizeType.Big);

                _item.showUpgrades = true;
                _item.showRuleButtons = true;
                _item.externalInfoWidget = unitInfoWidget;
                int width = _item.Width;

                _item.Position = new Geom2d.Vector(startPos + (actualI * (width + deltaPos)), _item.Position.y);
                _item.initStackItem(this, creatureUid, count, _session.baseCoefficients.getTierByStack(i, _session.playerData.isAllTiers), (uint)i, _session.playerData.description.buffedLeadership(armyType == ArmyManagerForm.ArmyType.Army),
                                    unitButtonClick, unitSelect);
                // The slot index as widget name; _setUnitWidgetSelection also relies on child
                // order matching this index.
                _item.Name = i.ToString();
                _item.NeedShowFullInfo = true;

                _armyPanel.AddChild(_item);

                actualI++;
                if (_selArmyStackId == (uint)i)
                {
                    _item.Select = true;
                }
            }

            // Store widgets' drag state depends on the force shown, so it is recomputed after the
            // slots change.
            _onArmyTypeUpdate();
        }

        /// <summary>
        /// Does nothing while freezeUpdateStore is set. Fills the store panel for one tab: race
        /// tabs from the player's race store data, graveyard and tavern tabs from the cached Sklep
        /// and tavern lists.
        /// </summary>
        private void _fillStore(int tabIndex, bool bForceClean)
        {
            if (_session == null)
                return;

            if (freezeUpdateStore)
                return;

            // Race tabs can update their existing widgets in place when the same tab is refilled;
            // graveyard and tavern tabs, a tab change or a forced clean always start from an empty
            // panel.
            if (bForceClean || tabIndex != _selStoreTab || tabIndex == _graveyardTabId || tabIndex == _tavernTabId)
            {
                // 1. очищаем все слоты
                _storePanel.RemoveAllChilds();
                _selStoreTab = -1;
            }

            int raceIndex = (int)tabIndex;

            if (tabIndex != _graveyardTabId && tabIndex != _tavernTabId)
            {
                var raceStore = _session.playerData.getRaceStoreData(raceIndex);
                _fillRaceStore(raceStore);
            }
            else if(tabIndex == _graveyardTabId)
            {
                _fillUnsortedStore(StoreContainer.Sklep, Units.UnitTir.MAX_VAL);
            }
            else if (tabIndex == _tavernTabId)
            {
                _fillUnsortedStore(StoreContainer.Tavern, Units.UnitTir.MAX_VAL);
            }

            _storePanel.InvalidateBound();
            _storePanel.UpdateState();
            _selStoreTab = tabIndex;
            // Restores the tab's saved scroll offset; the key must exist in _scrollPos, which
            // holds every tab created in _createStoreTabs.
            _storePanel.Origin = new Geom2d.Vector(0, -_scrollPos[_selStoreTab]);

            Manager.Singleton.SetFocus(_storePanel);

            // The new-unit flag has now been used for selection and info display, so it is cleared
            // after the first fill that shows it.
            clearNewUnit();
        }

        // Receive focus by external widget.
        protected void GotFocusHandler(object theSender, object theData)
        {
            Manager.Singleton.SetFocus(_storePanel);
        }


        /// <summary>
        /// Posts a command instead of moving focus inside the focus callback, so the store panel
        /// takes focus when the command runs.
        /// </summary>
        public override void GotFocus()
        {
            CommandManager.Singleton.Post(new Command(GotFocusHandler, this, null));
        }

        /// <summary>
        /// Lists a container's entries in list order, skipping null entries and zero counts; index
        /// rises only for shown entries, so the grid has no gaps.
        /// </summary>
        private void _fillUnsortedStore(StoreContainer store, Units.UnitTir unitTir)
        {
            var list = _getStoreList(store);
            if (list == null)
                return;

            uint count = 0;
            int index = -1;
            for (int i = 0; i < list.Count; i++)
            {
                bool inverseRec = false;
                int itemIndex = inverseRec ? list.Count - (i + 1) : i;

                var item = list[itemIndex];
                if (item == null)
                    continue;

                count = item.count;
                if (count == 0)
                    continue;

                index++;

                _addStoreUnitWidgetUnsorted(Units.UnitTir.MAX_VAL, index, item.creature_id, count, store, false);
            }
        }

        /// <summary>
        /// Places widgets in a grid by position index: columns = panel width / widget width; e.g. a
        /// 400-wide panel with 80-wide widgets gives 5 columns, so index 7 lands in column 2, row
        /// 1.
        /// </summary>
        private void _addStoreUnitWidgetUnsorted(Units.UnitTir tier, int posIndex, uint uid, uint count, StoreContainer store, bool locked)
        {
            var item = new StoreUnitWidget(StoreUnitWidget.SizeType.Small);

            item.showUpgrades = true;
            item.showRuleButtons = true;
            item.externalInfoWidget = unitInfoWidget;

            int height = item.Height;
            int width = item.Width;

            int maxRowCount = _storePanel.Width / item.Width;

            item.Position = new Geom2d.Vector((posIndex % maxRowCount) * width, (posIndex / maxRowCount) * height);

            _initStoreUnitWidget(uid, count, tier, item, store, locked);

            _storePanel.AddChild(item);
        }

        /// <summary>
        /// Places one widget of a race tier row; row i is the tier row, j the column within it.
        /// </summary>
        private void _addStoreUnitWidget(Units.UnitTir tier, int i, int j, bool startShift, int maxRowCount, uint uid, uint count, StoreContainer store, bool locked)
        {
            var item = new StoreUnitWidget(StoreUnitWidget.SizeType.Small);

            item.showUpgrades = true;
            item.showRuleButtons = true;
            item.externalInfoWidget = unitInfoWidget;
            item.onSendLockIconType = _onGetLockIconType;

            int height = item.Height;
            int width = item.Width;

            int offsetX = 0;
            if (startShift)
            {
                // Centres the row in the panel; e.g. panel 400, widget 80, 3 units: (400 - 240) /
                // 2 = 80 px left margin.
                offsetX = (_storePanel.Width - item.Width*maxRowCount)/2;
            }

            item.Position = new Geom2d.Vector(offsetX + j * width, i * height );

            _initStoreUnitWidget(uid, count, tier, item, store, locked);

            _storePanel.AddChild(item);
        }

        /// <summary>
        /// Sklep and tavern widgets lose the garrison icon and carry an action, Resurrect or Feed,
        /// whose tooltip shows the unit's resurrect cost or the tier's feed cost.
        /// </summary>
        private void _initStoreUnitWidget(uint uid, uint count, Units.UnitTir tier, StoreUnitWidget item, StoreContainer store, bool locked)
        {
            item.initStoreItem(this, uid, count, tier, unitButtonClick, unitSelect, locked);
            item.NeedShowFullInfo = true;

            item.showGarrisonIcon = !(store == StoreContainer.Sklep || store == StoreContainer.Tavern);

            if (store == StoreContainer.Sklep || store == StoreContainer.Tavern)
            {
                item.CurrentActionType = (store == StoreContainer.Sklep) ? StoreUnitWidget.ActionType.Resurrect : StoreUnitWidget.ActionType.Feed;
                var unitDesc = DataStructs.ArmyUnit.getDescByCreatureId(uid);
                item.ActionToolTip = TextManager.Singleton.ParseAndFormat((store == StoreContainer.Sklep) ? "AM_ResurrectGoldToolTip" : "AM_FeedsFooToolTip",
                    (store == StoreContainer.Sklep) ? unitDesc.resurrectCost : (uint)Logic.BaseCoefficients.getFeedCreatureMoralCostByTier(unitDesc.tier));
            }

            _trySelectStoreUnit(uid, item);
        }

        /// <summary>
        /// A widget is selected when it is the flagged new unit or the remembered store selection;
        /// only the new unit also opens its info.
        /// </summary>
        private static void _trySelectStoreUnit(uint uid, StoreUnitWidget item)
        {
            bool needSelect = false;
            if (_lastNewUnit == uid || _selStoreUid == uid)
            {
                needSelect = true;

                if (_lastNewUnit == uid)
                {
                    item.showInfo();
                }
            }

            item.Select = needSelect;
        }

        /// <summary>
        /// Заполнить вкладку Store указанной расой юнитов
        /// </summary>
        /// <param name="raceStore"> Юниты расы по тирам </param>
        private void _fillRaceStore(Dictionary<int, Dictionary<int, uint>> raceStore)
        {
            // An already filled panel means the same tab is refilled, so its widgets are updated
            // in place rather than added again; tiers go from T3 down, one row each, so T3 is row
            // 0.
            bool startShift = _storePanel.ChildCount > 0;

            int startIndex = 0;
            for (Units.UnitTir tier = Units.UnitTir.T3; tier >= 0; tier--)
            {
                _fillRaceTierUnits(tier, raceStore, startIndex, startShift);
                startIndex++;
            }
        }

        /// <summary>
        /// Заполнить строку юнитов указанной расы и указанного тира
        /// </summary>
        /// <param name="tier"> Тир юнитов </param>
        /// <param name="raceStore"> Юниты расы по тирам </param>
        /// <param name="row"> Номер заполняемой строки </param>
        /// <param name="updateOnly"> Только обновить существующие виджеты </param>
        private bool _fillRaceTierUnits(Units.UnitTir tier, Dictionary<int, Dictionary<int, uint>> raceStore, int row, bool updateOnly)
        {
            // Returns false when there is no race data or no entry for this tier; the row is then
            // neither created nor updated.
            if (raceStore == null)
                return false;

            Dictionary<int, uint> unitsTierRaceStore;
            if (!raceStore.TryGetValue((int)tier, out unitsTierRaceStore))
                return false;

            // Ищем количество юнитов указаной строки
            int maxRowCount = -1;
            // The tier map is keyed by column; the highest key plus one gives the row length, so
            // keys 0, 1 and 3 make four columns with column 2 shown as an empty slot
            // (uint.MaxValue).
            foreach (var kv in unitsTierRaceStore)
                maxRowCount = Math.Max(kv.Key, maxRowCount);

            ++maxRowCount;

            // Заполняем строку юнитов указанной строки
            for (int i = 0; i < maxRowCount; i++)
            {
                uint unitsUid = uint.MaxValue;
                uint count = 0;
                bool locked = true;
                bool notFound = false;

                // A column whose unit is missing from the reserve keeps its id, count 0 and is
                // passed as not found, which becomes the widget's locked flag.
                if (unitsTierRaceStore.TryGetValue(i, out unitsUid))
                {
                    SharedTypes.ArmyStoreDescription store = _getStoreUnitByUid(unitsUid, StoreContainer.ReserveStore);
                    if(store != null)
                    {
                        count = store.count;
                    }
                    else
                    {
                        locked = true;
                        notFound = true;
                    }
                }
                else
                {
                    unitsUid = uint.MaxValue;
                }

                if(!updateOnly)
                {
                    _addStoreUnitWidget(tier, row, i, true, maxRowCount, locked ? unitsUid : uint.MaxValue, count, StoreContainer.ReserveStore, notFound);
                }
                else
                {
                    // Update mode searches the panel for the widget with the same creature id and
                    // refreshes its count, lock and selection; a unit with no widget yet gets
                    // none.
                    var childNode = _storePanel.FirstChild;
                    while (childNode != null)
                    {
                        var unit = childNode.Value as StoreUnitWidget;
                        if (unit != null && unitsUid == unit.creatureUid)
                        {
                            unit.updateStoreItem(count, notFound);
                            _trySelectStoreUnit(unitsUid, unit);
                            break;
                        }
                        childNode = childNode.Next;
                    }
                }
            }
            
            return true;
        }

        private SharedTypes.ArmyStoreDescription _getStoreUnitByUid(uint uid, StoreContainer store)
        {
            if (_session == null)
                return null;

            var desc = _getStoreDict(store);
            if (desc == null)
                return null;

            var unit = getUnitByUid(uid, desc);
            return unit;
        }

        /// <summary>
        /// Returns false when the unit is not in the given container; otherwise reports whether its
        /// count differs from the last history snapshot.
        /// </summary>
        private bool _hasStoreHistChanged(uint uid, StoreContainer store)
        {
            if (_session == null)
                return false;

            var store_unit = _getStoreUnitByUid(uid, store);
            if (store_unit == null)
                return false;

            var hist_data = _getStoreHist(store);
            if (hist_data == null)
                return false;

            bool bChanged = _hasUnitHistChanged(uid, hist_data, store_unit);

            return bChanged;
        }

        /// <summary>
        /// TryGetValue leaves ret null on a miss, so callers get null for an unknown creature id.
        /// </summary>
        private static SharedTypes.ArmyStoreDescription getUnitByUid(uint uid, Dictionary<uint, SharedTypes.ArmyStoreDescription> desc)
        {
            SharedTypes.ArmyStoreDescription ret;
            desc.TryGetValue(uid, out ret);
            return ret;
        }

        /// <summary>
        /// True when the creature is missing from the history list or its first entry there has a
        /// different count; false only when a matching entry has the same count.
        /// </summary>
        private bool _hasUnitHistChanged(uint uid, List<SharedTypes.ArmyStoreDescription> descList, SharedTypes.ArmyStoreDescription desc)
        {
            foreach (var it in descList)
            {
                if (it.creature_id == desc.creature_id)
                {
                    if (it.count == desc.count)
                        return false;

                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps a container to its cache; Unknown gets null, which every caller checks.
        /// </summary>
        private Dictionary<uint, SharedTypes.ArmyStoreDescription> _getStoreDict(StoreContainer store)
        {
            Dictionary<uint, SharedTypes.ArmyStoreDescription> ret = null;
            switch (store)
            {
                case StoreContainer.ReserveStore: { ret = _creaturesStoreDict; break; }
                case StoreContainer.Sklep: { ret = _creaturesSklepDict; break; }
                case StoreContainer.Tavern: { ret = _creaturesTavernDict; break; }
            }
            return ret;
        }

        private List<SharedTypes.ArmyStoreDescription> _getStoreHist(StoreContainer store)
        {
            List<SharedTypes.ArmyStoreDescription> ret = null;
            switch (store)
            {
                case StoreContainer.ReserveStore: { ret = _creaturesStoreListHistory; break; }
                case StoreContainer.Sklep: { ret = _creaturesSklepListHistory; break; }
                case StoreContainer.Tavern: { ret = _creaturesTavernListHistory; break; }
            }
            return ret;
        }

        private List<SharedTypes.ArmyStoreDescription> _getStoreList(StoreContainer store)
        {
            List<SharedTypes.ArmyStoreDescription> ret = null;
            switch (store)
            {
                case StoreContainer.ReserveStore: { ret = _creaturesStoreList; break; }
                case StoreContainer.Sklep: { ret = _creaturesSklepList; break; }
                case StoreContainer.Tavern: { ret = _creaturesTavernList; break; }
            }
            return ret;
        }

        private void _initControls()
        {
            _createStoreTabs();
            _createScrollsData();
            _textForLockUnit.Visible = false;
        }

        /// <summary>
        /// Creates one cloned tab per race in ascending race id order, then registers the existing
        /// graveyard and tavern buttons with their fixed ids.
        /// </summary>
        private void _createStoreTabs()
        {
            var raceData = _session.playerData.getUnitRaces();
            raceData.Sort();
            if (raceData != null)
            {
                foreach (var raceId in raceData)
                {
                    _createStoreTab(raceId);
                }
            }

            _addTabButton(_graveyardTabId, graveyardBtn);
            _addTabButton(_tavernTabId, tavernBtn);
        }

        private bool _isEmptyRace(Units.UnitRace race)
        {
            return false;
        }

        /// <summary>
        /// _scrollPos is static and filled only on the first opening, so the saved offsets and the
        /// set of tab ids stay from then on.
        /// </summary>
        private void _createScrollsData()
        {
            if (_scrollPos.Count > 0)
                return;

            foreach (var raceInd in _store_tabs)
            {
                _scrollPos.Add(raceInd.Key, 0);
            }
        }

        /// <summary>
        /// Without a template no race tab is created; the clone is added next to the template in
        /// the same parent.
        /// </summary>
        private void _createStoreTab(int tabId)
        {
            if (_storeTabTemplateBtn == null)
                return;

            var tabBtn = _storeTabTemplateBtn.Clone() as ButtonExWidget;
            _storeTabTemplateBtn.Parent.AddChild(tabBtn);

            _addTabButton(tabId, tabBtn);
        }

        private void _addTabButton(int tabId, ButtonExWidget tabBtn)
        {
            // Encodes the tab id in the name so OnButtonEvent can read it back; tabs start hidden
            // until _correctTabsPosition sets visibility. A repeated id makes Dictionary.Add
            // throw.
            tabBtn.Name = storeTabPrefix + tabId;
            tabBtn.Visible = false;
            tabBtn.IconId = _ico_path + tabId;
            if(_graveyardTabId == tabId)
            {
                tabBtn.Icon.Cols = 4;
            }
            tabBtn.ToolTip.TextId = storeTabTooltipPrefix + tabId;
            _store_tabs.Add(tabId, tabBtn);
        }


        /// <summary>
        /// All events are passed on to the unit info panel after the form's own handling, so its
        /// buttons work while it is embedded in this form.
        /// </summary>
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (theEvent == ButtonEvent.Click)
            {
                if (theButton.Name == "globalCloseBtn" || theButton.Name == "closeBtn2")
                {
                    Close();
                }
                else if (theButton.Name.StartsWith(storeTabPrefix))
                {
                    // Reads the tab id back from the button name, e.g. "store_tab_3" gives 3; the
                    // store selection is dropped before switching.
                    int raceIndex = System.Convert.ToInt32(theButton.Name.Substring(storeTabPrefix.Length));

                    _selStoreUid = 0;
                    _selectStoreTab(raceIndex, false, false);

                    if(raceIndex == _graveyardTabId)
                        Goto.GotoManager.instance.onShowGraveyardTab(this);
                }
                else if (theButton == _armyTabBtn)
                {
                    _selectArmyTab(ArmyType.Army, false, false);
                }
                else if (theButton == _garrisonTabBtn)
                {
                    _selectArmyTab(ArmyType.Garrison, false, false);
                }
            }

            if(unitInfoWidget != null)
            {
                unitInfoWidget.OnButtonEvent(theButton, theEvent, theParam);
            }
        }

        public override void OnScrollEvent(ScrollBarWidget theScrollBar, ScrollBarEvent theEvent, object theParam)
        {
            base.OnScrollEvent(theScrollBar, theEvent, theParam);

            if (theEvent == ScrollBarEvent.Change)
            {
                if (theScrollBar == _storeScroll && _selStoreTab >= 0)
                {
                    // Saves the offset under the current tab, which _fillStore restores when the
                    // tab is shown again.
                    _scrollPos[(int)_selStoreTab] = theScrollBar.ScrollPos;
                }
            }
        }

        /// <summary>
        /// When shift-deactivation is on, pressing Shift stops the running drag and blocks new ones
        /// until Shift is released; otherwise dragging is always allowed.
        /// </summary>
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            if(_bShiftDeactivateDrag)
            {
                if (_bCanDrag && (Input.GetKeyDown(KeyCode.RightShift) || Input.GetKeyDown(KeyCode.LeftShift)))
                {
                    DragManager.Singleton.Stop();
                    _bCanDrag = false;
                }
                else if (!_bCanDrag)
                {
                    if (Input.GetKeyUp(KeyCode.RightShift) || Input.GetKeyUp(KeyCode.LeftShift))
                    {
                        _bCanDrag = true;
                    }
                }
            }
            else
            {
                _bCanDrag = true;
            }
        }

        public override void OnUpdateData()
        {
            base.OnUpdateData();

            var gfoc = GameCore.getSession().baseCoefficients.leadershipGarrison;
            // The coefficient becomes a percent bonus; e.g. 1.2 gives 120 - 100 = 20.
            int percentDemonFromGarrison = System.Convert.ToInt32(gfoc * 100);
            percentDemonFromGarrison -= 100;
            _leadershipGarrisonText.Format(percentDemonFromGarrison);

            // Shown only on the garrison view, and never together with the lock explanation text.
            _leadershipGarrisonText.Visible = _textForLockUnit.Visible ? false : (armyType == ArmyType.Garrison);
        }

        private bool _bCanDrag = true;

        public bool canStartDrag(StoreUnitWidget Widget)
        {
            // Dragging a filled garrison slot away would empty it, so at least two filled garrison
            // slots are required; otherwise a message is queued and the drag refused.
            if (Widget.storeCount > 0 && armyType == ArmyType.Garrison && Widget.mode == StoreUnitWidget.Mode.Stack)
            {
                // подсчет нужен: нельзя сделать гарнизон пустым!
                int filled = 0;
                var stacks_data = _getArmyStacks(armyType);
                foreach (var stack in stacks_data)
                {
                    if (stack.count > 0)
                        filled++;
                }
                if (filled <= 1)
                {
                    Logic.InfoMessageTask task = new Logic.InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                    task.setText("AM_DragMessage1");
                    task.setTitle("AM_DragMessageTitle");
                    _session.addTask(task);
                    return false;
                }
            }

            // Reserve widgets drag only on race tabs and only with units left; graveyard and
            // tavern widgets are acted on through their buttons instead.
            if (Widget.mode == StoreUnitWidget.Mode.Store)
            {
                if (_selStoreTab == _graveyardTabId || _selStoreTab == _tavernTabId || Widget.storeCount <= 0)
                    return false;
            }

            if (Widget.mode == StoreUnitWidget.Mode.Stack)
            {
                if (Widget.creatureUid == uint.MaxValue)
                    return false;
            }

            // Empty army slots never drag; everything else also needs the shift state and the
            // widget's own flag.
            return _bCanDrag && Widget.canDrag;
        }

		/// <summary>
		/// On drag start each widget in both panels is marked as a drop target or not by _canDrop;
		/// cancel or drop clears all marks.
		/// </summary>
		public void OnDragManagerEvent(DragEvent theEvent, object theData)
		{
			StoreUnitWidget _dragWidget = theData as StoreUnitWidget;

			switch (theEvent)
			{
			case DragEvent.Start:
				_setAllowDrop(_storePanel, _dragWidget, true);
				_setAllowDrop(_armyPanel, _dragWidget, true);
				break;
			case DragEvent.Cancel:
			case DragEvent.Drop:
				_setAllowDrop(_storePanel, _dragWidget, false);
				_setAllowDrop(_armyPanel, _dragWidget, false);
				break;
			}
		}

        /// <summary>
        /// Expects every child of the panel to be a StoreUnitWidget, since the cast result is used
        /// without a null check.
        /// </summary>
        private void _setAllowDrop(PanelWidget panel, StoreUnitWidget dragWidget, bool bSet)
        {
            var childNode = panel.FirstChild;
            while (childNode != null)
            {
                StoreUnitWidget storeWidget = childNode.Value as StoreUnitWidget;
                storeWidget.AllowDrop = bSet ? _canDrop(dragWidget, storeWidget) : false;
                childNode = childNode.Next;
            }
        }

        /// <summary>
        /// A reserve widget accepts only units dragged out of a slot; for slot targets the tier and
        /// morale rules decide.
        /// </summary>
        private bool _canDrop(StoreUnitWidget dragWidget, StoreUnitWidget targetWidget)
        {
            if (targetWidget.mode == StoreUnitWidget.Mode.Store)
                return dragWidget.mode == StoreUnitWidget.Mode.Stack;


            // If destination is free and unit already locate in other stack - disallow drop
            if (dragWidget.mode == StoreUnitWidget.Mode.Store && targetWidget.mode == StoreUnitWidget.Mode.Stack)
            {
                // A reserve unit already standing in some slot may only be dropped onto that same
                // slot, so one creature never fills two slots.
                var childNode = _armyPanel.FirstChild;
                bool bFound = false;
                while (childNode != null)
                {
                    StoreUnitWidget store = childNode.Value as StoreUnitWidget;
                    if(store.creatureUid == dragWidget.creatureUid)
                    {
                        bFound = true;
                        break;
                    }
                    childNode = childNode.Next;
                }

                if(bFound)
                {
                    return dragWidget.creatureUid == targetWidget.creatureUid;
                }
            }

            // проверяем тир стека и мораль юнита
            return _checkStackTier(dragWidget, targetWidget) && _checkStackMorality(dragWidget) ;
        }

        /// <summary>
        /// The creature's current morale must be strictly above the minimum for the tier of the
        /// slot it is dragged from.
        /// </summary>
        private bool _checkStackMorality(StoreUnitWidget dragWidget)
        {
            var hero = _session.playerData.description;
            var moral = hero.listMoralCreatures.getCreatureMoral(dragWidget.creatureUid, (float)hero.impacts.maxMoralAbsModifier);
            return moral > Logic.BaseCoefficients.getMinCreatureMoralByTier(dragWidget.stackTier);
        }

        /// <summary>
        /// The target slot's tier must be at least the dragged unit's tier; when two occupied slots
        /// with different creatures swap, the source slot must also fit the target's unit.
        /// </summary>
        private bool _checkStackTier(StoreUnitWidget dragWidget, StoreUnitWidget targetWidget)
        {
            if (dragWidget.creatureUid == uint.MaxValue)
                return false;

            // E.g. dragging a T2 unit onto a slot of tier T1 fails here whatever the other checks
            // say.
            bool targetCheck = targetWidget.stackTier >= dragWidget.unitTier;
            bool dragCheck = targetWidget.creatureUid == uint.MaxValue || (dragWidget.stackTier >= targetWidget.unitTier);

            if (targetWidget.mode == StoreUnitWidget.Mode.Stack &&
                dragWidget.mode == StoreUnitWidget.Mode.Stack &&
                targetWidget.creatureUid != dragWidget.creatureUid)
            {
                return (targetCheck && dragCheck);
            }

            return (targetCheck);
        }
        /// <summary>
        /// Starts a drag only if canStartDrag agrees and none is running; after DragManager
        /// accepts, army slots are highlighted exactly where AllowDrop is set.
        /// </summary>
        public void startDragging(IDragDropElement dragWidget)
        {
            if (canStartDrag(dragWidget as StoreUnitWidget) == false)
                return;

            if (_bDragging)
                return;

            if (DragManager.Singleton.Start(dragWidget, dragWidget, (dragWidget as StoreUnitWidget)._iconWidget.ImageId,
                                        (dragWidget as StoreUnitWidget)._iconWidget.Size, true))
            {
                _bDragging = true;

                // Select all droppable widget when start drag.
                var childNode = _armyPanel.FirstChild;
                while (childNode != null)
                {
                    StoreUnitWidget storeWidget = childNode.Value as StoreUnitWidget;
                    if (storeWidget != null)
                        storeWidget.Select = storeWidget.AllowDrop;

                    childNode = childNode.Next;
                }
            }
        }

        public bool isDragging()
        {
            return _bDragging;
        }

        /// <summary>
        /// Clears the slot highlights; a cancelled drop or missing widget reselects the source,
        /// otherwise the move is chosen by the modes of source and target.
        /// </summary>
        public void onDragResult(IDragDropElement targetWidget, bool bDrop, object theData)
        {
            if (!_bDragging)
                return;

            _bDragging = false;

            var childNode = _armyPanel.FirstChild;
            while (childNode != null)
            {
                StoreUnitWidget storeWidget = childNode.Value as StoreUnitWidget;
                if (storeWidget != null)
                    storeWidget.Select = false;

                childNode = childNode.Next;
            }

            StoreUnitWidget sourceWidget = theData as StoreUnitWidget;
            if (!bDrop || sourceWidget == null || targetWidget == null)
            {
                if (sourceWidget != null)
                    sourceWidget.Select = true;
                return;
            }

            // Slot to reserve empties the slot; reserve to slot fills it; slot to slot swaps or
            // splits.
            if ((sourceWidget.mode == StoreUnitWidget.Mode.Stack && (targetWidget as StoreUnitWidget).mode == StoreUnitWidget.Mode.Store))
            {
                _removeUnitsFromStack(sourceWidget.stackId, true);
            }
            else if ((targetWidget as StoreUnitWidget).mode == StoreUnitWidget.Mode.Stack && sourceWidget.mode == StoreUnitWidget.Mode.Store)
            {
                _tryAddUnitToStack(targetWidget as StoreUnitWidget, sourceWidget);
            }
            else if ((targetWidget as StoreUnitWidget).mode == StoreUnitWidget.Mode.Stack && sourceWidget.mode == StoreUnitWidget.Mode.Stack)
            {
                _trySwitchStacs(targetWidget as StoreUnitWidget, sourceWidget);
            }
        }

        /// <summary>
        /// A drop on its own slot or from an empty slot does nothing; different creatures swap
        /// whole stacks, and the same creature opens the count dialog to split between the two
        /// slots.
        /// </summary>
        private void _trySwitchStacs(StoreUnitWidget targetWidget, StoreUnitWidget sourceWidget)
        {
            if (targetWidget.stackId == sourceWidget.stackId || sourceWidget.creatureUid == uint.MaxValue)
                return;

            uint stackId1 = targetWidget.stackId;
            uint stackId2 = sourceWidget.stackId;
            uint creatureUid1 = targetWidget.creatureUid;
            uint creatureUid2 = sourceWidget.creatureUid;
            uint count1 = targetWidget.storeCount;
            uint count2 = sourceWidget.storeCount;

            // Covers an occupied target; the next branch covers an empty target, and both hand the
            // swapped pairs to _setStacksUnits.
            if(targetWidget.creatureUid != sourceWidget.creatureUid && targetWidget.creatureUid != uint.MaxValue )
            {
                _setStacksUnits(stackId1, creatureUid2, count2, stackId2, creatureUid1, count1, false);
            }
            else if (targetWidget.creatureUid != sourceWidget.creatureUid && targetWidget.creatureUid == uint.MaxValue)
            {
                _setStacksUnits(stackId1, creatureUid2, count2, stackId2, creatureUid1, count1, false);
            }
            else
            {
                // The split limit is leadership / unit cost; e.g. 1000 / 40 = 25. When both slots
                // already hold 25 there is nothing to split and no dialog opens.
                uint maxCount = 0;
                uint level = _session.playerData.description.buffedLeadership(armyType == ArmyType.Army);
                maxCount = level / sourceWidget.unitDesc.leaderShipCost;

                if(maxCount == count1 && maxCount == count2)
                    return;

                _unitCountForm = UnitCountForm.Show();
                _unitCountForm.Listener = unitCountListener;
                // The lower slot id always goes first with its own count, so the dialog shows the
                // slots in order whichever way the drag went.
                _unitCountForm.setExchangeData(creatureUid2, UnitCountForm.ObjectType.Unit, maxCount, 
                                                            (stackId1 < stackId2) ? stackId1 : stackId2, (stackId1 < stackId2) ? count1 : count2,
                                                            (stackId1 < stackId2) ? stackId2 : stackId1, (stackId1 < stackId2) ? count2 : count1, true);
            }
        }

        /// <summary>
        /// Returns both slots to the reserve before filling them, so each set can draw from the
        /// combined reserve; the store panel stays frozen meanwhile and one army update is sent at
        /// the end.
        /// </summary>
        private void _setStacksUnits(uint stackId1, uint creatureUid1, uint count1, uint stackId2, uint creatureUid2, uint count2, bool bSetZero)
        {
            freezeUpdateStore = true;
            _removeUnitsFromStack(stackId1, false);
            _removeUnitsFromStack(stackId2, false);
            _setStackUnitCount(stackId1, creatureUid1, count1, bSetZero, false);
            _setStackUnitCount(stackId2, creatureUid2, count2, bSetZero, false);
            _setUnitWidgetSelection(_armyPanel, stackId1, true, true);
            _sendArmyUpdate();
            freezeUpdateStore = false;
        }

        /// <summary>
        /// Moves the whole Sklep count of a creature into the reserve locally, without sending a
        /// resurrect, and raises the counter so one fewer later updateData(true) gets through.
        /// </summary>
        public void _internalResurrectFromSklepAfterBuy(uint creatureUid)
        {
            var resurrectUnit = _getStoreUnitByUid(creatureUid, StoreContainer.Sklep);
            if (resurrectUnit == null)
                return;

            uint maxCount = resurrectUnit.count;
            if (maxCount == 0)
                return;

            if (_setResurrectFromSklep(creatureUid, maxCount, false))
                _updateCounter++;
        }

        /// <summary>
        /// Drops tavern entries whose morale reached the tier maximum from both the dictionary and
        /// the list, then redraws unconditionally.
        /// </summary>
        public void updateMorality()
        {
            if (_session == null)
                return;

            var store = _getStoreList(StoreContainer.Tavern);
            for (int i = 0; i < store.Count; i++)
            {
                var unitDesc = DataStructs.ArmyUnit.getDescByCreatureId(store[i].creature_id);
                if (unitDesc == null)
                    continue;

                var hero = _session.playerData.description;
                var moralUnitValue = hero.listMoralCreatures.getCreatureMoral(store[i].creature_id, (float)hero.impacts.maxMoralAbsModifier);
                if (moralUnitValue >= Logic.BaseCoefficients.getMaxCreatureMoralByTier(unitDesc.tier, (float)hero.impacts.maxMoralAbsModifier))
                {
                    // The index steps back after RemoveAt so the entry that moved into this
                    // position is not skipped.
                    _creaturesTavernDict.Remove(store[i].creature_id);
                    _creaturesTavernList.RemoveAt(i);
                    i--;
                }
            }

            updateData(false);
        }

        /// <summary>
        /// Moves count units from the Sklep cache into the reserve cache; a missing unit or a count
        /// larger than the Sklep holds is logged and nothing changes.
        /// </summary>
        private bool _setResurrectFromSklep(uint creatureUid, uint count, bool sendUpdate)
        {
            if (_session == null || creatureUid == uint.MaxValue)
                return false;

            var resurrectUnit = _getStoreUnitByUid(creatureUid, StoreContainer.Sklep);
            if(resurrectUnit == null)
            {
                _Log.ErrorA("Unit {0} in sklep not found", creatureUid);
                return false;
            }

            if (resurrectUnit.count < count)
            {
                _Log.ErrorA("Incorrect resurrected count");
                return false;
            }

            // An entry at zero is removed from both the Sklep dictionary and list, so the
            // graveyard button turns off once the Sklep is empty.
            resurrectUnit.count -= count;
            if (resurrectUnit.count == 0)
            {
                _creaturesSklepDict.Remove(creatureUid);
                var sklepList = _getStoreList(StoreContainer.Sklep);
                foreach(var fItem in sklepList)
                {
                    if(fItem.creature_id == resurrectUnit.creature_id)
                    {
                        sklepList.Remove(fItem);
                        break;
                    }
                }
            }

            // An existing reserve entry is increased in place; otherwise a new entry goes to the
            // reserve dictionary through _addUnitToStore.
            var unit = _getStoreUnitByUid(creatureUid, StoreContainer.ReserveStore);
            if (unit == null)
            {
                unit = new SharedTypes.ArmyStoreDescription(creatureUid, count);
                _addUnitToStore(unit);
            }
            else
            {
                unit.count += count;
            }            

            // History is saved before the redraw; the session call, when requested, comes last and
            // raises the update counter.
            _saveHistUnits();

            updateData(false);

            if (sendUpdate)
            {
                _resurrectCreatures(creatureUid, count);
            }

            return true;
        }

        /// <summary>
        /// Sends one creature id and count as a one-entry list, then raises the counter so that one
        /// fewer later updateData(true) redraws.
        /// </summary>
        private void _resurrectCreatures(uint creatureUid, uint count)
        {
            var resurrectUnits_list = new List<SharedTypes.ArmyStoreDescription>();
            resurrectUnits_list.Add(new SharedTypes.ArmyStoreDescription(creatureUid, count));
            _session.armyManager.onResurrectCreatures(resurrectUnits_list);

            _updateCounter++;
        }

        /// <summary>
        /// Computes how many units the target slot may hold and either fills it at once or opens
        /// the count dialog.
        /// </summary>
        private void _tryAddUnitToStack(StoreUnitWidget targetWidget, StoreUnitWidget storeWidget)
        {
            uint addCount = 0;
            uint maxCount = 0;

            // When the slot already holds this creature its units count toward the available
            // amount, since they return to the reserve when the slot is reset.
            if (targetWidget.creatureUid == storeWidget.creatureUid)
                addCount = targetWidget.storeCount;

            // The limit follows from the leadership of the force shown; e.g. 500 / 30 gives 16.
            uint level = _session.playerData.description.buffedLeadership(armyType == ArmyType.Army);
            maxCount = level / storeWidget.unitDesc.leaderShipCost;

            // Not even one unit fits: a message is queued and nothing changes.
            if ( level < storeWidget.unitDesc.leaderShipCost)
            {
                Logic.InfoMessageTask task = new Logic.InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                task.setTitle("MT_Info");
                task.setText("AM_NotEnoughLeadership");
                _session.addTask(task);
                return;
            }

            var sourceUnit = _getStoreUnitByUid(storeWidget.creatureUid, StoreContainer.ReserveStore);
            if (sourceUnit == null)
            {
                maxCount = 0;
            }
            else
            {
                // Capped by the reserve plus the units already in the slot; e.g. a limit of 16, 10
                // in reserve and 4 in the slot give min(16, 14) = 14.
                maxCount = System.Math.Min(maxCount, sourceUnit.count + addCount);
            }

            // Nothing to add when no unit is available or the slot already holds the maximum.
            if (maxCount <= 0 || addCount == maxCount)
                return;


            if (!_bAutoFullStack)
            {
                _unitCountForm = UnitCountForm.Show();
                _unitCountForm.Listener = unitCountListener;
                _unitCountForm.setCountData(storeWidget.creatureUid, UnitCountForm.ObjectType.Unit, maxCount, targetWidget.stackId, addCount);
            }
            else
            {
                // Before filling, the creature is taken out of any other slot, so it ends up in
                // the target slot only.
                var childNode = _armyPanel.FirstChild;
                while (childNode != null)
                {
                    StoreUnitWidget store = childNode.Value as StoreUnitWidget;
                    if (store.creatureUid == storeWidget.creatureUid && store.stackId != targetWidget.stackId)
                    {
                        _removeUnitsFromStack(store.stackId, false);
                    }
                    childNode = childNode.Next;
                }
                _setStackUnitCount(targetWidget.stackId, storeWidget.creatureUid, maxCount, false, true);
            }
        }



        /// <summary>
        /// Returns the slot's current occupant to the reserve, clears every slot that held it, then
        /// takes setCount units of the new creature from the reserve; e.g. reserve A=20, slot 2
        /// holds B×5, set A×12: B's reserve rises by 5 and A's falls to 8.
        /// </summary>
        private void _setStackUnitCount(uint stackId, uint creatureUid, uint setCount, bool bSetZero, bool sendUpdate)
        {
            if (_session == null || creatureUid == uint.MaxValue)
                return;

            SharedTypes.ArmyStoreDescription store_unit;
            bool bUpdatedData = false;
            var stacks_data = _getArmyStacks(armyType);

            for (int i = 0; i < 5; i++)
            {
                SharedTypes.StackDescription sd = stacks_data[i];
                if (i != stackId)
                    continue;

                // Same creature and count already in the slot: nothing to do, so no redraw and no
                // update is sent.
                if (sd.creature_id == creatureUid && sd.count == setCount)
                    return;

                // An empty slot gives uint.MaxValue here, which finds no reserve entry and is then
                // refused by _addUnitToStore.
                store_unit = _getStoreUnitByUid(sd.creature_id, StoreContainer.ReserveStore);
                if (store_unit == null)
                {
                    store_unit = new SharedTypes.ArmyStoreDescription(sd);
                    _addUnitToStore(store_unit);
                }
                else
                {
                    store_unit.count += sd.count;
                }

                // Clears each slot that held the occupant's creature, not only stackId.
                stacks_data.ForEach(delegate(SharedTypes.StackDescription item) {
                    if (item.creature_id == sd.creature_id)
                    {
                        item.creature_id = uint.MaxValue;
                        item.count = 0;
                    }
                });
                bUpdatedData = true;

                break;
            }

            // Zero is written into the slot only when bSetZero asks for it; otherwise the slot
            // stays empty.
            if (setCount > 0 || (bSetZero && setCount == 0))
            {
                SharedTypes.StackDescription stack = new SharedTypes.StackDescription(creatureUid, setCount);
                store_unit = _getStoreUnitByUid(creatureUid, StoreContainer.ReserveStore);
                if (store_unit == null)
                {
                    _Log.ErrorA("Unit store not found: {0}", creatureUid);
                    return;
                }

                // The occupant has already been returned to the reserve when these checks fail, so
                // an error here leaves the slot empty.
                if (store_unit.count < stack.count)
                {
                    _Log.ErrorA("Unsuffutient units count in store: {0}", creatureUid);
                    return;
                }

                store_unit.count -= stack.count;
                stacks_data[(int)stackId] = stack;
                bUpdatedData = true;
            }

            // After a change the store selection is dropped, history saved and the panels redrawn;
            // only when sending is the slot reselected and the new stacks sent to the session.
            if (bUpdatedData)
            {
                _selStoreUid = 0;

                _saveHistUnits();

                updateData(false);

                if (sendUpdate)
                {
                    _setUnitWidgetSelection(_armyPanel, stackId, true, true);
                    _sendArmyUpdate();
                }
            }
        }

        /// <summary>
        /// Adds to the lookup dictionary only, leaving _creaturesStoreList unchanged; null entries,
        /// empty slot ids and creatures already present are ignored.
        /// </summary>
        private void _addUnitToStore(SharedTypes.ArmyStoreDescription store)
        {
            if (store == null)
                return;

            if (store.creature_id == uint.MaxValue)
                return;

            SharedTypes.ArmyStoreDescription store_unit;
            if (_creaturesStoreDict.TryGetValue(store.creature_id, out store_unit))
                return;

            _creaturesStoreDict[store.creature_id] = store;
        }

        public void setMouseOver(IDragDropElement mouseOver)
        {
        }

        // Select tab of slots.
        private void _selectStoreTab(int tabIndex, bool updateForce, bool bForceClean)
        {
            // Acts only when the tab changes or a redraw is forced; each tab label gets the
            // active, disabled or inactive colour, and only the chosen tab is pressed.
            if (_selStoreTab != tabIndex || updateForce)
            {
                foreach (var raceInd in _store_tabs)
                {
                    raceInd.Value.OnUpdateState();
                    string text = _delabelizate("AM_TabName",    ((raceInd.Key == tabIndex) ? "TabColorActive" :
                                                                  (raceInd.Value.state == ButtonState.Disable) ? "TabColorDisabled" : "TabColorInactive"),
                                                                 "AM_Store_Tab_" + raceInd.Key);

                    raceInd.Value.Text = text;
                    raceInd.Value.Pressed = (raceInd.Key == tabIndex) ? true : false;
                }

                _fillStore(tabIndex, bForceClean);
                _onArmyTypeUpdate();
            }
        }

        /// <summary>
        /// Acts only when the force changes or a redraw is forced; both labels use the active
        /// colour and only the pressed state marks the chosen force.
        /// </summary>
        private void _selectArmyTab(ArmyType iType, bool updateForce, bool bForceClean)
        {
            if (armyType != iType || updateForce)
            {
                _armyTabBtn.Text = _delabelizate("AM_TabName", "TabColorActive", "AM_Army_Tab");
                _armyTabBtn.Pressed = false;

                _garrisonTabBtn.Text = _delabelizate("AM_TabName", "TabColorActive", "AM_Garrison_Tab");
                _garrisonTabBtn.Pressed = false;

                switch (iType)
                {
                    case ArmyType.Army: _armyTabBtn.Pressed = true; break;
                    case ArmyType.Garrison: _garrisonTabBtn.Pressed = true; break;
                }

                // Setting armyType before _fillStacks makes the slots read the cached list of the
                // new force.
                armyType = iType;

                _fillStacks();
            }
        }


        /// <summary>
        /// Calls the close callback with true while the form is still active, then deactivates it;
        /// OnDeactivate does the clean-up.
        /// </summary>
        public static void CloseForm()
        {
            bool action_state = true;
            if (_form != null && _form.isActive && _form._onCloseAction != null)
            {                
                _form._onCloseAction(action_state);
            }
            Manager.Singleton.DeactivateForm(_form);
        }

        public override void OnDeactivate()
        {
            unitInfoWidget.onVisibleEvent -= _onVisibleUnitInfoWidget;

            _session.heroDescUpdated -= _onUpdateHeroDescription;

            // Must run before _form is cleared, because _saveHistUnits reads the lists through
            // _form and returns when it is null.
            _saveHistUnits();

            DragManager.Singleton.Listener -= OnDragManagerEvent;


            // Slot and store selection are reset on close, while the tab, army type and scroll
            // offsets stay for the next opening.
            _selArmyStackId = uint.MaxValue;
            _selStoreUid = 0;
            UnitCountForm.Close();

            _form = null;

            base.OnDeactivate();
        }

        /// <summary>
        /// Static, so it works through the open instance; it replaces each history list with copies
        /// of the cached entries, leaving out empty slot ids.
        /// </summary>
        private static void _saveHistUnits()
        {
            if (_form == null)
                return;

            _creaturesStoreListHistory.Clear();
            _creaturesSklepListHistory.Clear();
            _creaturesTavernListHistory.Clear();

            foreach (var it in _form._creaturesStoreList)
            {
                if (it.creature_id != uint.MaxValue)
                {
                    _creaturesStoreListHistory.Add(new SharedTypes.ArmyStoreDescription(it));
                }
            }

            foreach (var it in _form._creaturesSklepList)
            {
                if (it.creature_id != uint.MaxValue)
                {
                    _creaturesSklepListHistory.Add(new SharedTypes.ArmyStoreDescription(it));
                }
            }
            foreach (var it in _form._creaturesTavernList)
            {
                if (it.creature_id != uint.MaxValue)
                {
                    _creaturesTavernListHistory.Add(new SharedTypes.ArmyStoreDescription(it));
                }
            }
        }


        public void Close()
        {
            CloseForm();
        }

        /// <summary>
        /// An empty slot id yields null without logging; an unknown id logs an error and also
        /// yields null.
        /// </summary>
        public static DataStructs.ArmyUnit getUnitDescription(uint uid)
        {
            if (uid == uint.MaxValue)
                return null;

            var info = DataStructs.ArmyUnit.getDescByCreatureId(uid);
            if (info == null)
            {
                _Log.ErrorA("Army description id {0} not found", uid);
            }
            return info;
        }

        /// <summary>
        /// Only selections count; selecting in one panel clears the other and records either the
        /// creature id or the slot index, never both.
        /// </summary>
        private void unitSelect(StoreUnitWidget widget, bool bSelected)
        {
            if (!bSelected)
                return;

            PanelWidget panel;
            if (widget.mode == StoreUnitWidget.Mode.Store)
            {
                panel = _storePanel;
                _clearSelection(_armyPanel);
            }
            else
            {
                panel = _armyPanel;
                _clearSelection(_storePanel);
            }

            var childNode = panel.FirstChild;
            while (childNode != null)
            {
                StoreUnitWidget store = childNode.Value as StoreUnitWidget;

                if (widget == store)
                {
                    if (widget.mode == StoreUnitWidget.Mode.Store)
                    {
                        _selStoreUid = widget.creatureUid;
                        _selArmyStackId = uint.MaxValue;
                    }
                    else
                    {
                        _selArmyStackId = widget.stackId;
                        _selStoreUid = 0;
                    }

                    // Scrolls the panel so the selected widget is in view.
                    panel.EnsureVisible(store);
                }

                store.Select = (widget == store);

                childNode = childNode.Next;
            }

            // The navigation manager is told of each selection, after the widgets' selected state
            // is set.
            GotoManager.instance.onSelectArmyManagerUnit(this, widget);
        }

        private void _clearSelection(PanelWidget panel)
        {
            _setUnitWidgetSelection(panel, uint.MaxValue, false, false);
        }

        /// <summary>
        /// With isIndex the widget at that child position is matched, otherwise by creature id; uid
        /// uint.MaxValue matches nothing and clears the panel. E.g. (_armyPanel, 2, true, true)
        /// selects slot 2 and records it.
        /// </summary>
        private void _setUnitWidgetSelection(PanelWidget panel, uint uid, bool isIndex, bool state)
        {
            var childNode = panel.FirstChild;
            bool procceed = false;
            // Counts every child, including non-unit widgets, so the index matches slot ids only
            // while the panel holds unit widgets alone.
            int index = 0;
            bool _state = false;

            while (childNode != null)
            {
                StoreUnitWidget store = childNode.Value as StoreUnitWidget;

                if (store != null)
                {
                    _state = false;

                    if (uid != uint.MaxValue)
                    {
                        if (!isIndex && store.creatureUid == uid)
                        {
                            _state = state;
                            procceed = true;
                            _selArmyStackId = uint.MaxValue;
                            _selStoreUid = uid;
                        }
                        else if (isIndex && index == uid && uid != uint.MaxValue)
                        {
                            _state = state;
                            procceed = true;
                            _selArmyStackId = uid;
                            _selStoreUid = 0;
                        }
                    }

                    store.Select = _state;
                }
                childNode = childNode.Next;
                index++;
            }

            // A requested selection that matched no widget also hides the info panel.
            if (state && !procceed)
            {
                unitInfoWidget.Visible = false;
            }
        }

        /// <summary>
        /// Only double clicks on filled, draggable widgets act: a left double click on a slot
        /// returns its units to the reserve and sends the change.
        /// </summary>
        private void unitButtonClick(StoreUnitWidget widget, KeyCode theKey, Geom2d.Vector thePos, int theClickCount)
        {
            if (theClickCount < 2)
                return;

            if (widget.creatureUid == uint.MaxValue)
                return;

            if (!canStartDrag(widget))
                return;

            // While shift-deactivation is off this condition always holds.
            if ((!_bDragging && !_bCanDrag) || !_bShiftDeactivateDrag)
            {
                if (theKey == KeyCode.Mouse0 && widget.mode == StoreUnitWidget.Mode.Stack)
                {
                    _selArmyStackId = uint.MaxValue;
                    _removeUnitsFromStack(widget.stackId, true);
                }
            }
        }

        /// <summary>
        /// Static entry for callers outside the form; it does nothing while the form is closed.
        /// </summary>
        public static void tryResurrectFromSklep(uint creatureUid)
        {
            if (_form == null)
                return;

            _form._tryResurrectFromSklep(creatureUid);
        }

        public static void tryFeed(uint creatureUid)
        {
            if (_form == null)
                return;

            _form._tryFeed(creatureUid);
        }

        /// <summary>
        /// Opens the buy dialog for resurrecting a Sklep unit, limited by gold and by the units in
        /// the Sklep; the choice is applied in unitCountListener.
        /// </summary>
        private void _tryResurrectFromSklep(uint creatureUid)
        {
            if (_session == null)
                return;

            var item = _getStoreUnitByUid(creatureUid, StoreContainer.Sklep);
            if (item == null || item.count == 0)
                return;

            var unitDesc = getUnitDescription(creatureUid);
            if (unitDesc == null)
                return;

            uint maxCount = 0;
            uint costUnit = unitDesc.resurrectCost;
            // A zero cost is reported as an error rather than allowing free resurrection.
            if (costUnit == 0)
            {
                Logic.InfoMessageTask task = new Logic.InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                task.setTitle("MT_Error");
                task.setText("MT_CostNotSetRes");
                _session.addTask(task);
                return;
            }

            uint countMoney = (uint)_session.playerData.description.GetMoney(SharedTypes.MoneyType.Money);
            // E.g. 1000 gold at a cost of 300 allows 3; with no unit affordable the buy-money
            // prompt is shown instead.
            maxCount = countMoney / costUnit;
            if (maxCount <= 0)
            {
                _session.buyMoneyMessage(unitDesc.name, true, SharedTypes.MoneyType.Money);
                return;
            }

            // E.g. 3 affordable but 2 in the Sklep gives 2, used both as maximum and as the
            // dialog's start value.
            maxCount = System.Math.Min(item.count, maxCount);

            _unitCountForm = UnitCountForm.Show();
            _unitCountForm.Listener = unitCountListener;
            _unitCountForm.setBuyData(creatureUid, UnitCountForm.ObjectType.Unit, maxCount, maxCount, costUnit, UnitCountForm.BuyType.Resurrect);

            GotoManager.instance.onShowSelectCountDialog(_unitCountForm);
        }

        /// <summary>
        /// Only creatures listed in the tavern can be fed; the food dialog decides, and on Ok one
        /// unit's feeding is sent through the army manager.
        /// </summary>
        private void _tryFeed(uint creatureUid)
        {
            if (_session == null)
                return;

            var item = _getStoreUnitByUid(creatureUid, StoreContainer.Tavern);
            if (item == null || item.count == 0)
                return;

            var unitDesc = getUnitDescription(creatureUid);
            if (unitDesc == null)
                return;

            FoodsStackForm.show(creatureUid, (stackForm) =>
            {
                if(stackForm.Result == FoodsStackForm.Results.Ok)
                {
                    _session.armyManager.onFeedCreatures(new List<SharedTypes.ArmyStoreDescription>() { new SharedTypes.ArmyStoreDescription(unitDesc.uid, 1) });

                }
            });
        }

        /// <summary>
        /// Returns a slot's units to the reserve and clears every slot holding the same creature;
        /// empty or out-of-range slots leave nothing to update.
        /// </summary>
        private void _removeUnitsFromStack(uint stackId, bool sendUpdate)
        {
            if (_session == null || stackId == uint.MaxValue)
                return;

            bool bUpdatedData = false;

            uint creatureUid = uint.MaxValue;
            var stacks_data = _getArmyStacks(armyType);

            for (int i = 0; i < 5; i++)
            {
                SharedTypes.StackDescription sd = stacks_data[i];
                if (sd.creature_id == uint.MaxValue || i != stackId)
                    continue;

                var unit = _getStoreUnitByUid(sd.creature_id, StoreContainer.ReserveStore);
                if (unit == null)
                {
                    unit = new SharedTypes.ArmyStoreDescription(sd);
                    _addUnitToStore(unit);
                }
                else
                {
                    unit.count += sd.count;
                    // The id is kept only when the reserve already had an entry; otherwise it
                    // stays uint.MaxValue and the selection below clears the store panel and hides
                    // the info panel.
                    creatureUid = unit.creature_id;
                }

                stacks_data.ForEach(delegate(SharedTypes.StackDescription it) {
                    if (it.creature_id == sd.creature_id)
                    {
                        it.creature_id = uint.MaxValue;
                        it.count = 0;
                    }
                });

                bUpdatedData = true;

                break;
            }

            if (bUpdatedData)
            {
                _saveHistUnits();

                updateData(false);

                if (sendUpdate)
                {
                    _setUnitWidgetSelection(_storePanel, creatureUid, false, true);
                    _sendArmyUpdate();
                }
            }
        }

        /// <summary>
        /// Sends the cached stacks of the force shown, flagged as field army or garrison, and
        /// raises the counter so one fewer later updateData(true) redraws.
        /// </summary>
        protected void _sendArmyUpdate()
        {
            if (_session == null)
                return;

            _session.sendUpdateArmyStacks(_getArmyStacks(armyType), armyType == ArmyType.Army);
            _updateCounter++;
        }

        /// <summary>
        /// Reacts only when the tracked dialog deactivates; an Ok result is applied according to
        /// the dialog's mode: count sets one slot, exchange sets two slots of one creature, buy
        /// resurrects.
        /// </summary>
        private void unitCountListener(Form theForm, FormEvent theEvent, object theParam)
        {
            if (theForm == _unitCountForm && theEvent == FormEvent.Deactivate)
            {
                _unitCountForm.Listener = null;

                if (_unitCountForm.isOk)
                {
                    if (_unitCountForm.mode == UnitCountForm.Mode.Count)
                    {
                        _setStackUnitCount(_unitCountForm.stackId1, _unitCountForm.Uid, _unitCountForm.count1, false, true);
                    }
                    else if (_unitCountForm.mode == UnitCountForm.Mode.Exchange)
                    {
                        _setStacksUnits(_unitCountForm.stackId1, _unitCountForm.Uid, _unitCountForm.count1, _unitCountForm.stackId2, _unitCountForm.Uid, _unitCountForm.count2, false);
                    }
                    else if (_unitCountForm.mode == UnitCountForm.Mode.Buy)
                    {
                        _setResurrectFromSklep(_unitCountForm.Uid, _unitCountForm.count1, true);
                    }
                }

                // The navigation manager learns the result in either case, then the dialog
                // reference is dropped.
                GotoManager.instance.onCloseSelectCountDialog(_unitCountForm.isOk);

                _unitCountForm = null;
            }
        }
        /// <summary>
        /// The action on a reserve widget resurrects only on the graveyard tab; empty slots and
        /// other tabs are ignored.
        /// </summary>
        public void onAction(IDragDropElement widget)
        {
            if ((widget as StoreUnitWidget).creatureUid == uint.MaxValue)
                return;
            if ((widget as StoreUnitWidget).mode == StoreUnitWidget.Mode.Store && _selStoreTab == _graveyardTabId)
            {
                _tryResurrectFromSklep((widget as StoreUnitWidget).creatureUid);
            }
        }

        /// <summary>
        /// Refreshes every widget in both panels; each child is expected to be a StoreUnitWidget.
        /// </summary>
        internal void updateUnitWidgets()
        {
            var childNode = _storePanel.FirstChild;
            while (childNode != null)
            {
                StoreUnitWidget unit = childNode.Value as StoreUnitWidget;

                unit.updateInternalState();

                childNode = childNode.Next;
            }

            childNode = _armyPanel.FirstChild;
            while (childNode != null)
            {
                StoreUnitWidget unit = childNode.Value as StoreUnitWidget;

                unit.updateInternalState();

                childNode = childNode.Next;
            }
        }

        /// <summary>
        /// The graveyard and tavern buttons are enabled only when their cached list has entries.
        /// </summary>
        private void _checkGraveyard()
        {
            var sklepStore = _getStoreList(ArmyManagerForm.StoreContainer.Sklep);
            graveyardBtn.Enabled = (sklepStore != null && sklepStore.Count > 0);
        }

        private void _checkTavern()
        {
            var tavernStore = _getStoreList(ArmyManagerForm.StoreContainer.Tavern);
            tavernBtn.Enabled = (tavernStore != null && tavernStore.Count > 0);
        }

        /// <summary>
        /// uint.MaxValue stands for no new unit; the flag stays until a store fill clears it.
        /// </summary>
        public static void setNewUnit(uint unitId)
        {
            _lastNewUnit = unitId;
        }

        public static bool hasNewUnit()
        {
            return !(_lastNewUnit == uint.MaxValue);
        }

        public static void clearNewUnit()
        {
            _lastNewUnit = uint.MaxValue;
        }

        public static DataStructs.ArmyUnit getNewUnit()
        {
            if (_lastNewUnit == uint.MaxValue)
                return null;

            return  DataStructs.ArmyUnit.getDescByCreatureId(_lastNewUnit);

        }

        /// <summary>
        /// Context parameters not handled by the form are also offered to the unit info panel.
        /// </summary>
        public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
            base.OnContextParam(theName, ref theValue, ref theResult);

            if(unitInfoWidget != null)
            {
                unitInfoWidget.OnContextParam(theName, ref theValue, ref theResult);
            }
        }

        /// <summary>
        /// Store widgets are checked against the other force's stacks: the army view passes
        /// garrison stacks and the garrison view passes army stacks.
        /// </summary>
        protected void _onArmyTypeUpdate()
        {
            List<SharedTypes.StackDescription> armySource = null;

            switch (armyType)
            {
                case ArmyType.Army: armySource = _session.playerData.description.garrisonArmyDescription.stacks; break;
                case ArmyType.Garrison: armySource = _session.playerData.description.activeArmyDescription.stacks; break;
            }

            _storePanel.ForEachChild(false, delegate (Widget widget) {
                StoreUnitWidget storeWidget = widget as StoreUnitWidget;
                if (storeWidget != null)
                {
                    storeWidget.checkCanDrag(armySource);
                }

            });
        }

        /// <summary>
        /// Any visibility change of the info panel hides the lock text, which also lets
        /// OnUpdateData show the garrison leadership text again.
        /// </summary>
        private void _onVisibleUnitInfoWidget(bool visible)
        {
            _textForLockUnit.Visible = false;
            InvalidateData();
        }

        /// <summary>
        /// Army and garrison locks each show their explanation text; any other lock type clears and
        /// hides it.
        /// </summary>
        private void _onGetLockIconType(StoreUnitWidget.LockIconType lockIconType)
        {
            var textId = string.Empty;
            bool visible = false;

            switch(lockIconType)
            {
                case StoreUnitWidget.LockIconType.Army:     textId = "AM_Unit_LockForGarrison_Text"; visible = true; break;
                case StoreUnitWidget.LockIconType.Garrison: textId = "AM_Unit_LockForArmy_Text"; visible = true; break;
            }

            _textForLockUnit.TextId = textId;
            _textForLockUnit.Visible = visible;
            InvalidateData();
        }

        /// <summary>
        /// Takes effect only while no form is open; the next updateData sees a tab at or above zero
        /// and keeps it.
        /// </summary>
        public static void selectTabForNextShow(int tabId)
        {
            if (isShow == false)
            {
                _selStoreTab = tabId;
            }
        }

        private void _tryHideUnitInfo(Geom2d.Vector theWorldPos)
        {
            // Закрываем InfoWidget, если показан, но кликнули мимо него
            if (unitInfoWidget != null && unitInfoWidget.Visible)
            {
                // A press inside the info panel leaves everything as it is, including the widgets'
                // info state.
                if (((UnityEngine.Rect)unitInfoWidget.WorldRect).Contains((Vector2)theWorldPos))
                    return;
                else
                {
                    unitInfoWidget.Visible = false;
                }
            }

            unSelectChildItems();
        }

        /// <summary>
        /// Tells every widget in both panels that its unit info is hidden.
        /// </summary>
        public void unSelectChildItems()
        {
            _storePanel.ForEachChild(false, delegate (Widget ctrl)
            {
                var stackW = ctrl as StoreUnitWidget;
                if(stackW != null)
                {
                    stackW.OnHideUnitInfo();
                }
            });

            _armyPanel.ForEachChild(false, delegate (Widget ctrl) {
                var stackW = ctrl as StoreUnitWidget;
                if (stackW != null)
                {
                    stackW.OnHideUnitInfo();
                }
            });
        }
    }
}
