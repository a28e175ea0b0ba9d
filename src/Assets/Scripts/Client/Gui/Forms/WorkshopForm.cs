/*
 * Shows the crafting workshop: a tabbed form where each tab holds item-collection templates from
 * one group and the panel below lists the active tab's collections as widgets. Static members keep
 * the single open instance, the cached tab order and a pending "new collection" id, so Show, Close
 * and the lock flag work without a form reference. On activation the form builds its tabs from the
 * group order list and the templates for the player's level, then either jumps to the pending
 * collection or activates the first tab. Filling the panel adds only enough widgets to cover the
 * visible height and queues the rest, and OnUpdate adds one queued widget per update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;

using Storage;
using UnityEngine;
using KeyCode = UnityEngine.KeyCode;

using Common.Logger;

namespace Gui
{
    public class WorkshopForm : Form
    {
        public const string TypeName = "WorkshopForm";

        [BindWidget("tabs")] private WorkshopTabsWidget _tabs;
        [BindWidget("itemsPanel")] private ContainerWidget _itemsPanel;
        [BindWidget("collection_notifier")] private WorkshopNotifierWidget _workshopNotifier;
        [BindWidget("globalCloseBtn")] private ButtonWidget _closeButton;
        [BindWidget("tabNameText")] private RichTextWidget _tabNameText;

        public static readonly string TEXTURES = "textures/interface/workshop";

        private static Logger _Log = Logger.@get(typeof (WorkshopForm));

        /// <summary>
        /// Tab order read from storage by _GetGroupsOrderList; it stays null when nothing valid was
        /// read, and that switches _arrangeCollectionsTemplates to building tabs from the
        /// templates' own group names.
        /// </summary>
        private static List<string> _GroupsOrderList = null;
        /// <summary>
        /// Open instance; Show sets it and OnDeactivate clears it, so while it is non-null a
        /// further Show closes the form instead of opening a second one.
        /// </summary>
        private static WorkshopForm _Form = null;

        private bool _IsLocked = false;

        /// <summary>
        /// Template id of a newly obtained collection, or -1 when there is none; static, so it
        /// survives between form instances until OnActivate or clearNewCollectionItem resets it.
        /// </summary>
        private static int _lastNewCollectionTemplateId = -1;

        /// <summary>
        /// Templates that did not fit the panel's visible height during the last fill, waiting for
        /// OnUpdate to turn them into widgets one at a time.
        /// </summary>
        private Queue<ItemsCollections.ItemCollectionTemplate> _collectionsWidgetsSpawnQueue =
            new Queue<ItemsCollections.ItemCollectionTemplate>();

        /// <summary>
        /// When false, a fill adds every collection widget at once instead of queueing those below
        /// the visible area.
        /// </summary>
        private bool _isQueuedSpawning = true;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="WorkshopForm"/>.
        /// </summary>
        public WorkshopForm()
        {

        }

        /// <summary>
        /// Raised by the static IsLocked setter on every assignment, even when the value does not
        /// change.
        /// </summary>
        private event Action _LockSwitched;
        public static bool isShown { get; private set; }
        public void subscribeOnLockSwitchedEvent(Action callback) { _LockSwitched += callback; }
        public void unsubscribeFromLockSwitchedEvent(Action callback) { _LockSwitched -= callback; }

        /// <summary>
        /// Освобождает неуправляемые ресурсы и выполняет другие действия по освобождению ресурсов.
        /// </summary>
        ~WorkshopForm()
        {

        }

        /// <summary>
        /// Возвращает имя типа.
        /// </summary>
        /// <returns>Имя типа.</returns>
        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Событие вызывается при активации формы.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();

            // The handler ignores its argument and fills the panel from whichever tab _tabs
            // reports as active.
            this._tabs.tabActivated += this._fillCollectionsPanel;
            this._closeButton.Listener += OnButtonEvent;

            this._arrangeCollectionsTemplates();

            // A pending collection takes precedence over the default first tab; the id is cleared
            // afterwards, so the jump happens only once.
            if (hasNewCollectionItem())
            {
                // Queueing is off during the jump so that any fill run within it adds all widgets,
                // letting locateCollection find a collection lying below the visible area.
                this._isQueuedSpawning = false;
                this.locateCollection(_lastNewCollectionTemplateId);
                this._isQueuedSpawning = true;
                clearNewCollectionItem();
            }
            else
            {
                this._activateFirstTab();
            }

            isShown = true;
        }

        /// <summary>
        /// Событие вызывается при деактивации формы.
        /// </summary>
        public override void OnDeactivate()
        {
            base.OnDeactivate();

            // Clearing the static reference lets the next Show open a new form, and makes IsLocked
            // read false and ignore writes.
            Form = null;
            isShown = false;
        }

        
        /// <summary>
        /// Событие вызывается при нажатии на кнопку.
        /// </summary>
        /// <param name="theButton">Виджет, который сгенерировал событие.</param>
        /// <param name="theEvent">Событие кнопки.</param>
        /// <param name="theParam">Пользовательский параметр.</param>
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (theEvent == ButtonEvent.Click)
            {
                if (theButton == this._closeButton)
                {
                    close();
                }
            }
        }

        /// <summary>
        /// Вызывается при освобождении ресурсов.
        /// </summary>
        public override void OnRelease()
        {
            base.OnRelease();


        }

        /// <summary>
        /// Вызывается перед перед кадром, где происходит клиентское поведении.
        /// </summary>
        /// <param name="delta">Дельта времени.</param>
        public override void OnUpdate(float delta)
        {
            base.OnUpdate(delta);


            // One widget per update spreads the work over frames; with 10 queued templates the
            // list is complete after 10 updates.
            if (this._isQueuedSpawning && this._collectionsWidgetsSpawnQueue.Count > 0)
            {
                ItemsCollections.ItemCollectionTemplate template = this._collectionsWidgetsSpawnQueue.Dequeue();
                WorkshopCollectionWidget newWidget = new WorkshopCollectionWidget(template);

                this._itemsPanel.AddChild(newWidget);
            }
        }

        /// <summary>
        /// Закрывает текущую форму.
        /// </summary>
        public void close()
        {
            Manager.Singleton.DeactivateForm(this);
        }

        /// <summary>
        /// Показывает всплывающее окно, когда создаётся новый предмет.
        /// </summary>
        /// <param name="itemId">Идентификатор предмета.</param>
        public void showMakeItemNotify(uint itemId)
        {
            // Statistics and the tutorial step are recorded before the check, so they happen even
            // when the popup is suppressed.
            Common.Statistics.Statistics.OnItemCraftedEvent(itemId);
            TutorialManager.Singleton.Finish(TutorialPart.Kraft);
            // The popup is shown only if the tutorial is no longer running after its craft step is
            // finished.
            if (TutorialManager.Singleton.Started)
            {
                return;
            }
            _workshopNotifier.notifyCrafted(itemId);
        }

        /// <summary>
        /// Перемещает фокус на заданной коллекци.
        /// </summary>
        /// <param name="templateId">Идентификатор шаблона.</param>
        public void locateCollection(int templateId)
        {
            // Returns without effect when the tabs widget is not bound, when no tab contains the
            // template, or when its widget is not in the panel.
            if (this._tabs == null)
            {
                return;
            }

            // Picks the first tab whose content holds a template with this id.
            WorkshopTabWidget tab = this._tabs.findTab(tabWidget => tabWidget.content.Any( (template) => template.templateId == templateId));

            if (tab == null)
            {
                return;
            }
            tab.isActive = true;
            WorkshopCollectionWidget widget = this._itemsPanel.FindWidget<WorkshopCollectionWidget>(widget_ => widget_.collection.templateId == templateId);
            if (widget == null)
            {
                return;
            }
            widget.accented = true;
            // A forced update lays out the panel first, so the widget's Position used for
            // scrolling is current.
            this._itemsPanel.UpdateState(Widget.UpdateOptions.Force);
            // Scrolls so the accented widget's top Y becomes the scroll position.
            this._itemsPanel.VertScrollBar.ScrollPos = widget.Position.Y;
        }

        /// <summary>
        /// Arranges the collections templates.
        /// </summary>
        private void _arrangeCollectionsTemplates()
        {
            try
            {
                // Tabs are rebuilt from scratch on every activation, since templates depend on the
                // current mall type, language and player level.
                this._tabs.removeAllTabs();

                if (_GroupsOrderList != null)
                {
                    foreach (string groupName in _GroupsOrderList)
                    {
                        this._tabs.addTab(new WorkshopTabWidget(groupName));
                    }
                }
                else
                {
                    _Log.Error("Failed to set up workshop tabs order.");
                }

                // Templates are grouped into tabs in the order they are returned; null entries are
                // skipped.
                foreach (ItemsCollections.ItemCollectionTemplate template in ItemsCollections.Manager.AllTemplates(GameCore.getItemMallType(),
                    ItemsCollections.Manager.getCurrentLanguage(), GameCore.getSession().playerData.description.level))
                {
                    if (template == null)
                    {
                        continue;
                    }

                    WorkshopTabWidget tab = this._tabs.findTab(t => t.Name == template.group);

                    // With a configured order, a template whose group has no tab is logged and
                    // dropped rather than given a new tab.
                    if (tab == null && _GroupsOrderList != null)
                    {
                        _Log.Error("Template {0} group name {1} is invalid.", template.templateId, template.group);
                        continue;
                    }
                    else if (tab == null && _GroupsOrderList == null)
                    {
                        tab = new WorkshopTabWidget(template.group);
                        this._tabs.addTab(tab);
                    }
                    
                    if (tab != null)
                    {
                        tab.content.Add(template);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed, leaving whatever tabs were built so far.
                _Log.Error("Error occured while arranging collection templates. {0}\n", e.ToString());
            }
        }

        private void _activateFirstTab()
        {
            // The predicate accepts any non-null tab, so this activates the first tab findTab
            // returns.
            var tab = this._tabs.findTab(tab_ => tab_ != null);
            if (tab != null)
            {
                tab.isActive = true;
            }
        }

        private void _activateEventTab()
        {
            // Used by Show when the caller asks for the tab whose name is exactly "event"; nothing
            // happens if that group is absent.
            var tab = this._tabs.findTab(tab_ => String.Equals(tab_.Name, "event"));
            if (tab != null)
            {
                tab.isActive = true;
            }
        }

        /// <summary>
        /// Заполняет панель коллекциями
        /// </summary>
        /// <param name="tab">Табуляция.</param>
        private void _fillCollectionsPanel(WorkshopTabWidget tab)
        {
            try
            {
                // Clearing both the panel and the queue stops widgets of the previous tab from
                // being added later by OnUpdate.
                _itemsPanel.RemoveChilds(widget => true);

                this._collectionsWidgetsSpawnQueue.Clear();

                Logic.LogicSession session = GameCore.getSession();

                uint playerLevel = session.playerData.description.level;

                // Upper bound on how many collections above the player's level are listed per tab.
                uint unavailableCollectionsToShow = session.baseCoefficients.unavailableCollectionsToShow;

                uint unavailableCollectionsShowed = 0; // Number of unavailable collections spawned.

                int panelHeight = this._itemsPanel.Height;

                int spawnedHeight = 0; // Used to be aware of all necessary and visible spawned.

                WorkshopTabWidget curTab = this._tabs.getActiveTab();

                // The heading text key is "WS_TabName_" followed by the tab's group name.
                this._tabNameText.Text = TextManager.Singleton.GetText("WS_TabName_" + curTab.Name);

                // Templates are listed by ascending position, so the locked collections that get
                // shown are the first ones in that order.
                curTab.content.OrderBy(collection => collection.position).ToList().ForEach(
                    (ItemsCollections.ItemCollectionTemplate template) =>
                {

                    if (template == null)
                    {
                        _Log.Error("Collection template is null. {0}\n");
                        return;
                    }

                    if (playerLevel >= template.minPlayerLevel)
                    {
                        // Height is checked before adding, so the widget that crosses the panel
                        // height is still added; with height 300 and widgets of 120 the third
                        // widget is added at 240, bringing the total to 360, and the fourth onward
                        // are queued.
                        if (this._isQueuedSpawning && spawnedHeight >= panelHeight)
                        {
                            this._collectionsWidgetsSpawnQueue.Enqueue(template);
                        }
                        else
                        {
                            WorkshopCollectionWidget newWidget = new WorkshopCollectionWidget(template);
                            this._itemsPanel.AddChild(newWidget);
                            spawnedHeight += newWidget.Height;
                        }
                    }
                    else
                    {
                        // Locked collections count toward the limit whether they are added now or
                        // queued; with a limit of 2, only the first two by position are listed and
                        // later ones are skipped.
                        if (unavailableCollectionsToShow > unavailableCollectionsShowed)
                        {
                            if (this._isQueuedSpawning && spawnedHeight >= panelHeight)
                            {
                                this._collectionsWidgetsSpawnQueue.Enqueue(template);
                            }
                            else
                            {
                                WorkshopCollectionWidget newWidget = new WorkshopCollectionWidget(template);
                                this._itemsPanel.AddChild(newWidget);
                                spawnedHeight += newWidget.Height;
                            }

                            unavailableCollectionsShowed++;
                        }
                    }

                    return;
                });

                this._itemsPanel.UpdateState(Widget.UpdateOptions.Force);
                // A fresh fill always starts scrolled to the top; locateCollection scrolls
                // afterwards when it needs a specific widget.
                this._itemsPanel.VertScrollBar.ScrollPos = 0;

                Manager.Singleton.SetFocus(this._itemsPanel);
            }
            catch (Exception e)
            {
                _Log.Error("Error occured while filling panel with collections. {0}\n", e.ToString());
            }
        }

        /// <summary>
        /// Static access to the open form's lock flag: reads false and ignores writes when no form
        /// is open, and each write notifies the lock subscribers.
        /// </summary>
        public static bool IsLocked
        {
            get
            {
                return (_Form != null) ? _Form._IsLocked : false;
            }
            set
            {
                if (_Form != null)
                {
                    _Form._IsLocked = value;
                    if (_Form._LockSwitched != null) _Form._LockSwitched();
                }
            }
        }

        public static WorkshopForm Form
        {
            get { return _Form; }
            private set { _Form = value; }
        }

        /// <summary>
        /// Acts as a toggle: opens the form and returns it when none is open, otherwise closes the
        /// open one and returns null.
        /// </summary>
        public static WorkshopForm Show(bool openEventTab)
        {
            if (_Form == null)
            {
                // The group order is loaded only while the cache is null, so a failed read is
                // retried on the next Show.
                if (_GroupsOrderList == null)
                {
                    _GroupsOrderList = _GetGroupsOrderList();
                }
                // The cast yields null if the manager returns something that is not a
                // WorkshopForm.
                _Form = Manager.Singleton.ActivateForm(WorkshopForm.TypeName, true) as WorkshopForm;
                if (openEventTab)
                {
                    _Form._activateEventTab();
                }
                return _Form;
            }
            else
            {
                WorkshopForm.Close();   // закрываем если открыта
                return null;
            }
        }

        public static void Close()
        {
            if (_Form != null)
            {
                _Form.close();
            }
        }

        public static void setNewCollectionItem(Int32 templateId)
        {
            _lastNewCollectionTemplateId = templateId;
        }

        public static bool hasNewCollectionItem()
        {
            return _lastNewCollectionTemplateId != -1;
        }

        public static void clearNewCollectionItem()
        {
            _lastNewCollectionTemplateId = -1;
        }

        /// <summary>
        /// Resolves the pending collection id to the item it grants, or null when there is no
        /// pending id, no template or no session.
        /// </summary>
        public static Loot.ItemDesc getNewCollectionItem()
        {
            if (_lastNewCollectionTemplateId == -1)
            {
                return null;
            }

            ItemsCollections.ItemCollectionTemplate template =
                ItemsCollections.Manager.getStaticCollectionTemplate(_lastNewCollectionTemplateId);
            if (template == null)
            {
                return null;
            }

            Logic.LogicSession session = GameCore.getSession();
            if (session == null)
            {
                return null;
            }

            Loot.ItemDesc itemDesc = null;
            // The special item id is preferred unless it equals uint.MaxValue, which marks it
            // unset; collectionItemId is the fallback.
            uint itemId = (template.specialCollectionItemId != uint.MaxValue)
                ? template.specialCollectionItemId
                : template.collectionItemId;
            // When both ids are uint.MaxValue, no lookup is made and null is returned.
            if (itemId != uint.MaxValue)
            {
                itemDesc = session.itemsCollection.getItemDefaults(itemId);
            }

            return itemDesc;
        }

        /// <summary>
        /// Reads the group names in storage order, skipping entries that are not folders or have an
        /// empty name.
        /// </summary>
        private static List<string> _GetGroupsOrderList()
        {
            List<string> groups = new List<string>();

            CStorageFolder groupsList = ResourceLoader.getItemCollectionsGroups();

            CStorageFolder groupElement = null;

            if (groupsList == null || groupsList.Count < 1)
            {
                return null;
            }

            for (int i = 0; i < groupsList.Count; i++)
            {
                groupElement = groupsList.GetItem(i) as CStorageFolder;

                if (groupElement != null)
                {
                    string name = groupElement.GetItemAsString("name");

                    if (!String.IsNullOrEmpty(name))
                    {
                        groups.Add(name);
                    }
                }
            }

            // An empty result is turned into null, so callers treat "no valid names" the same as
            // "no data".
            return groups.Count > 0 ? groups : null;
        }

        public override void KeyDown(KeyCode key)
        {
            // Keys are not passed to the base form while the tutorial is running.
            if (TutorialManager.Singleton.Started == false)
            {
                base.KeyDown(key);
            }
        }
    }
}
