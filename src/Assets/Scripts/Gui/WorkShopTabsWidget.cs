/*
 * Drives the workshop's tab strip: a thin tabs container and the tab widget that holds the
 * collection templates listed under it. A tab marks itself for refresh when its active state
 * changes and does the refresh on the next OnUpdate. The refresh sets the pressed state, lock,
 * icon and tooltip from the tab's content and the player's level, and for the tab named "event"
 * also from whether the event tab is enabled for the current platform and language. Clicking the
 * tab button makes the tab active, which raises activated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Logic;
using Logger = Common.Logger.Logger;
using RPG;
using SharedTypes;

using ItemsCollections;

namespace Gui
{
    /// <summary>Widget for workshop tabs container.</summary>
    public sealed class WorkshopTabsWidget : TabsWidget<WorkshopTabWidget>
    {
        /// <summary>Widget type name.</summary>
        public const string TypeName = "workshop_tabs";

        /// <summary>Construstor.</summary>
        public WorkshopTabsWidget()
        {}

        /// <summary>Return widget type</summary>
        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>Adding tab to this widget container.</summary>
        /// <param name="tab">Tab widget.</param>
        public override WorkshopTabWidget addTab(WorkshopTabWidget tab)
        {
            return base.addTab(tab);
        }
    }
    /// <summary>Workshop tab.</summary>
    public sealed class WorkshopTabWidget : CustomWidget, ICustomTab<WorkshopTabWidget>
    {
        #region Const values
        public const string TypeName = "workshop_tab";
        #endregion
        #region Fields
        #region View widget fields
        [BindWidget("button")]
        private FixedButtonExWidget _tabButton                                  = null;
        [BindWidget("locked_icon")]
        private ImageWidget _lockedIcon                                         = null;
        #endregion
        #region Class fields
        private bool _needUpdate = false;
        private List<ItemCollectionTemplate> _content = new List<ItemCollectionTemplate>();
        private bool _isActive = false;
        #endregion
        #endregion
        #region Events
        public event Action<WorkshopTabWidget> activated;
        #endregion
        #region Properties
        /// <summary>
        /// A change schedules a refresh; activated fires only on a change to true, so setting an
        /// already active tab active again does nothing.
        /// </summary>
        public bool isActive
        {
            get {return _isActive;}
            set
            {
                if (_isActive != value)
                {
                    requestUpdate();
                    _isActive = value;
                    if (_isActive && activated != null)
                        activated(this);
                }
            }
        }
        public List<ItemCollectionTemplate> content
        {
            get {return _content;}
            private set {_content = value;}
        }
        #endregion
        #region Private methods
        private void _resetButtons()
        {
            if(_tabButton != null)
            {
                // The click activates the tab only when something listens to activated, so a tab
                // with no subscriber ignores clicks.
                _tabButton.Listener += delegate(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
                {
                    if (theEvent == ButtonEvent.Click)
                    {
                        if (activated != null)
                        {
                            isActive = true;
                        }
                    }
                };
            }
        }
        #endregion
        #region Public methods
        public WorkshopTabWidget()
        {
            Reset();
            _resetButtons();
        }
        public WorkshopTabWidget(string tabName):this()
        {
            // Name decides the icon, the tooltip key and the special handling of the event tab.
            Name = tabName;
        }

        /// <summary>Return widget type</summary>
        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>Called after this widget adding in parent widget.</summary>
        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            update();
        }

        /// <summary>Interval time physics update.</summary>
        /// <param name="delta">Time from last update call.</param>
        public override void OnUpdate(float delta)
        {
            base.OnUpdate(delta);
            // The flag collapses any number of requestUpdate calls into a single refresh per
            // OnUpdate call.
            if (!_needUpdate)
            {
                return;
            }
            _needUpdate = false;
            update();
        }

        /// <summary>Request concrete update content at next OnUpdate.</summary>
        public void requestUpdate()
        {
            _needUpdate = true;
        }

        public void update()
        {
            Logic.LogicSession session = GameCore.getSession();
            if (session == null)
            {
                return;
            }
            uint requiredLevel = uint.MaxValue;
            // The tab is locked when every collection requires a higher level than the player has.
            // All stops at the first unlocked collection, so requiredLevel is the true minimum
            // only when the tab is locked, which is the only case where the tooltip uses it. With
            // no content All returns true, so an empty tab is locked and requiredLevel stays
            // uint.MaxValue. Example: minimums of 12 and 15 at level 10 give a locked tab with
            // requiredLevel 12.
            bool isTabLocked = content.All((ItemCollectionTemplate collection) =>
                {
                    requiredLevel = Math.Min(requiredLevel, collection.minPlayerLevel);
                    return collection.minPlayerLevel > session.playerData.description.level;
                }
            );
            if (string.Equals(Name, "event"))
            {
                SocialNetworkOrPlatformIDs socialType = GameCore.getItemMallType();
                string langId = ItemsCollections.Manager.getCurrentLanguage();
                // The event tab can also be locked by configuration for the current platform and
                // language.
                isTabLocked |= !ItemsCollections.Manager.isWorkshopEventTabEnabled(socialType, langId);
                // The event tab blinks to draw attention only while it is available and not
                // selected.
                _tabButton.blinking = !isActive && !isTabLocked;
            }
            _tabButton.Pressed = isActive;
            _tabButton.Enabled = !isTabLocked;
            _lockedIcon.Visible = isTabLocked;
            // The icon texture comes from the tab name; a tab named "event" uses
            // "textures/interface/workshop/icon_event".
            _tabButton.IconId = "textures/interface/workshop/icon_" + Name;
            // There are three tooltips: the event lock text, the level lock text with
            // requiredLevel, or a per-tab text keyed by name.
            _tabButton.ToolTip.Text = isTabLocked ? String.Equals(Name, "event") ? TextManager.Singleton.ParseAndFormat("WS_LockedTabTooltip_event") :
                TextManager.Singleton.ParseAndFormat("WS_LockedTabTooltip", requiredLevel):
                TextManager.Singleton.ParseAndFormat("WS_TabTooltip_" + Name);
        }

        #endregion
    }
}
