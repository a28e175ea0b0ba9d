/*
 * Holds one game event as a client sees it. It is built either from a TextEventInfo record, where
 * unix times become DateTime values and the button name is parsed, or filled field by field by the
 * serializer. isActual tests the event against a half-open start..end window. serialize passes
 * every field through the ISaver in one fixed order, so reading and writing share one method.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;
using ZENRAVIA.Server.Times;

namespace SharedTypes
{
    /// <summary>
    /// A game event (sale, tournament, holiday, craft event...) as one platform and language see it:
    /// its kind, period, button, picture and level range. Made from a TextEventInfo, or sent by the server.
    /// </summary>
    public class TextEventInfoSimple : IDataStruct
    {
        /// <summary>
        /// Both default to uint.MaxValue. The info constructor keeps that default for version when
        /// no info is given.
        /// </summary>
        public uint eventId = uint.MaxValue;
        public uint version = uint.MaxValue;
        public TextEventType eventType;
        public TextEventButtonType buttonType;
        public DateTime start;
        public DateTime end;
        public string url = string.Empty;
        /// <summary>Picture url relative to the game canvas.</summary>
        public string image = string.Empty;
        public bool showTime;
        public bool showOnGameStart;
        public uint royalShopId;
        public byte minLevel;
        public byte maxLevel;
        public uint pveChallengeArmyId;
        public bool isCraftEvent;
        public CraftEventCollections collectionsInfo;

        public TextEventInfoSimple()
        {
        }

        /// <summary>
        /// When info is null only eventId, eventType and image are set. start and end then both
        /// stay default(DateTime), so isActual returns false for any time.
        /// </summary>
        public TextEventInfoSimple(uint eventId, TextEventType eventType, TextEventInfo info, string imageUrl)
        {
            this.eventId = eventId;
            this.eventType = eventType;
            this.image = imageUrl ?? string.Empty;
            if (info == null)
            {
                return;
            }
            TextEventButtonType button;
            // A null or unknown button name falls back to Ok. Enum.TryParse here is case-sensitive
            // and also accepts numeric strings such as "1".
            buttonType = Enum.TryParse(info.buttonType, out button) ? button : TextEventButtonType.Ok;
            version = info.version;
            start = TimeManager.getDateTimeFromUnixTime(info.start);
            end = TimeManager.getDateTimeFromUnixTime(info.end);
            url = info.url ?? string.Empty;
            showTime = info.showTime;
            showOnGameStart = info.showOnGameStart;
            royalShopId = info.royalShopId;
            minLevel = info.minLevel;
            maxLevel = info.maxLevel;
            pveChallengeArmyId = info.pveChallengeArmyId;
            isCraftEvent = info.isCraftEvent;
            collectionsInfo = info.collections;
        }

        /// <summary>The event runs at the given (server) time.</summary>
        public bool isActual(DateTime now)
        {
            // The window is half-open. For an event ending at 12:00, a call at exactly 12:00
            // returns false.
            return start <= now && now < end;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref eventId);
            saver.Add(ref version);
            // Enums pass through an int and are cast back, so a read that overwrites the int also
            // updates the field.
            int type = (int)eventType;
            saver.Add(ref type);
            eventType = (TextEventType)type;
            int button = (int)buttonType;
            saver.Add(ref button);
            buttonType = (TextEventButtonType)button;
            saver.Add(ref start);
            saver.Add(ref end);
            saver.Add(ref url);
            saver.Add(ref image);
            saver.Add(ref showTime);
            saver.Add(ref showOnGameStart);
            saver.Add(ref royalShopId);
            saver.Add(ref minLevel);
            saver.Add(ref maxLevel);
            saver.Add(ref pveChallengeArmyId);
            saver.Add(ref isCraftEvent);
            // The call order above is the binary layout. Inserting, removing or reordering a field
            // breaks data exchanged with the other side.
            saver.Add(ref collectionsInfo);
        }
    }
}
