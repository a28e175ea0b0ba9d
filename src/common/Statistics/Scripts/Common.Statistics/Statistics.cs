using System;
using SharedTypes;

namespace Common.Statistics
{
    /// <summary>
    /// The client's hub of statistics events: the forms report what the player did (a dialog button pressed, a quest
    /// answered, an item crafted, a game setting changed) and the listeners (TutorialManager's statistics steps) hear
    /// it through the static events. It also gives the names that statistics messages use for items, and the
    /// player's id in the social network, which the statistics calls to the web server send.
    /// </summary>
    public static class Statistics
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(Statistics));

        /// <summary>
        /// A quest dialog was answered (questID, the dialog's state: begin, accept, complete...)
        /// </summary>
        public delegate void QuestEventHandler(uint questID, Gui.ActorDialogForm.ChatFormState answer);

        /// <summary>
        /// A button of a dialog was pressed (the form's type name, its subtype if the form has several, the button's name)
        /// </summary>
        public delegate void DialogEventHandler(string dialogName, string dialogSubtype, string buttonName);

        /// <summary>
        /// An item was crafted in the workshop
        /// </summary>
        public delegate void ItemCraftedEventHandler(uint itemId);

        /// <summary>
        /// A game setting was changed to a new value
        /// </summary>
        public delegate void GameSettingsEventHandler(GameSettings.Options option, object value);

        public static event QuestEventHandler QuestEvent;
        public static event DialogEventHandler DialogEvent;
        public static event ItemCraftedEventHandler ItemCraftedEvent;
        public static event GameSettingsEventHandler GameSettingsEvent;

        private static string _socialNetworkUserId = string.Empty;

        /// <summary>
        /// The player's id in the social network: the one set by the code that got it from the social network, else
        /// the one the server keeps in the hero's description (soc_network_id), else empty
        /// </summary>
        public static string SocialNetworkUserId
        {
            get
            {
                if (!string.IsNullOrEmpty(_socialNetworkUserId))
                {
                    return _socialNetworkUserId;
                }
                Logic.LogicSession session = GameCore.getSession();
                if (session != null && session.playerData != null && session.playerData.description != null
                    && !string.IsNullOrEmpty(session.playerData.description.socNetworkId))
                {
                    return session.playerData.description.socNetworkId;
                }
                return string.Empty;
            }
            set { _socialNetworkUserId = value ?? string.Empty; }
        }

        public static void OnQuestEvent(uint questID, Gui.ActorDialogForm.ChatFormState answer)
        {
            _log.Debug("OnQuestEvent: quest[" + questID + "], answer[" + answer + "]");
            QuestEventHandler handler = QuestEvent;
            if (handler != null)
            {
                handler(questID, answer);
            }
        }

        public static void OnDialogEvent(string dialogName, string dialogSubtype, string buttonName)
        {
            _log.Debug("OnDialogEvent: dialog[" + dialogName + "], subtype[" + dialogSubtype + "], button[" + buttonName + "]");
            DialogEventHandler handler = DialogEvent;
            if (handler != null)
            {
                handler(dialogName, dialogSubtype, buttonName);
            }
        }

        public static void OnItemCraftedEvent(uint itemId)
        {
            _log.Debug("OnItemCraftedEvent: item[" + itemId + "]");
            ItemCraftedEventHandler handler = ItemCraftedEvent;
            if (handler != null)
            {
                handler(itemId);
            }
        }

        public static void OnGameSettingsEvent(GameSettings.Options option, object value)
        {
            _log.Debug("OnGameSettingsEvent: option[" + option + "], value[" + value + "]");
            GameSettingsEventHandler handler = GameSettingsEvent;
            if (handler != null)
            {
                handler(option, value);
            }
        }

        /// <summary>
        /// The name of an item in statistics messages: the shop lot's st1 when the server gave one, else the item's
        /// statName from the static data, else the item's id
        /// </summary>
        public static string getItemNameForStatistics(uint itemId, Loot.ItemDesc itemDefaults, ItemForCredits2 lotData)
        {
            if (lotData != null && !string.IsNullOrEmpty(lotData.st1))
            {
                return lotData.st1;
            }
            if (itemDefaults != null && !string.IsNullOrEmpty(itemDefaults.statName))
            {
                return itemDefaults.statName;
            }
            return itemId.ToString();
        }

        /// <summary>
        /// The name of an item in statistics messages, looked up in the current session's data
        /// </summary>
        public static string getItemNameForStatistics(uint itemId)
        {
            Loot.ItemDesc itemDefaults = null;
            ItemForCredits2 lotData = null;
            Logic.LogicSession session = GameCore.getSession();
            if (session != null)
            {
                if (session.itemsCollection != null)
                {
                    itemDefaults = session.itemsCollection.getItemDefaults(itemId);
                }
                if (session.playerData != null && session.playerData.itemsForCredits != null && session.playerData.description != null)
                {
                    lotData = session.playerData.itemsForCredits.getLotDataByItemId(itemId,
                        session.playerData.description.level, session.playerData.description.payLastUnixTime);
                }
            }
            return getItemNameForStatistics(itemId, itemDefaults, lotData);
        }
    }
}
