/*
 * Reads and writes boolean player flags kept as ClientFlag entries on the hero description. Before
 * the description exists, Set stores values in _pending, and Is checks _pending first. Once the
 * description exists, Set edits its flag list and commits the whole list through the session's
 * remote settings object. Unchanged values send nothing.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using SharedTypes;
using ZENRAVIA.Server.Location;

namespace Logic
{
    /// <summary>
    /// Настройки игрока (CustomFlag: автопополнение, отключённые части обучения, отправленная статистика...),
    /// которые хранятся на сервере во флагах клиента описания героя (ClientFlag: flagType - флаг, flagValue - 0/1).
    /// Изменение записывается во флаги описания и отправляется серверу через RICustomSettings.
    /// </summary>
    public class CustomSettings
    {
        private static readonly Logger _log = Logger.get(typeof(CustomSettings));

        private readonly LogicSession _session;
        /// <summary>Флаги, заданные до прихода описания героя.</summary>
        private readonly Dictionary<int, bool> _pending = new Dictionary<int, bool>();

        public CustomSettings(LogicSession session)
        {
            _session = session;
        }

        private List<ClientFlag> _flags
        {
            get
            {
                // Null only when there is no session, player data or description.
                if (_session == null || _session.playerData == null || _session.playerData.description == null)
                {
                    return null;
                }
                HeroDescription description = _session.playerData.description;
                if (description.clientFlags == null)
                {
                    // A missing list is created on the description itself, so later Finds and Adds
                    // work on the stored list.
                    description.clientFlags = new List<ClientFlag>();
                }
                return description.clientFlags;
            }
        }

        public bool Is(CustomFlag flag)
        {
            int type = (int)flag;
            bool pending;
            // A pending value wins over the server flag for as long as it is kept.
            if (_pending.TryGetValue(type, out pending))
            {
                return pending;
            }
            List<ClientFlag> flags = _flags;
            if (flags == null)
            {
                return false;
            }
            ClientFlag clientFlag = flags.Find(f => f.flagType == type);
            // A missing flag reads as false; any non-zero value reads as true.
            return clientFlag != null && clientFlag.flagValue != 0;
        }

        public void Set(CustomFlag flag, bool value)
        {
            int type = (int)flag;
            List<ClientFlag> flags = _flags;
            if (flags == null)
            {
                _pending[type] = value;
                return;
            }
            // The description is present now, so the pending value is dropped and the list becomes
            // the source.
            _pending.Remove(type);

            ClientFlag clientFlag = flags.Find(f => f.flagType == type);
            uint flagValue = value ? 1u : 0u;
            if (clientFlag == null)
            {
                // A missing flag already reads false, so setting false adds nothing and sends
                // nothing.
                if (!value)
                {
                    return;
                }
                clientFlag = new ClientFlag { flagType = type, flagValue = flagValue };
                flags.Add(clientFlag);
            }
            else if (clientFlag.flagValue == flagValue)
            {
                // Same value as stored: no commit is sent.
                return;
            }
            else
            {
                clientFlag.flagValue = flagValue;
            }

            RICustomSettings remote = _session.customSettings;
            if (remote != null && Network.Core.RClasses.REntityBase.isValid(remote))
            {
                // The whole flag list is sent, not just the changed flag.
                remote.clientFlags = flags;
                remote.commit();
            }
            else
            {
                // The change stays in the description's list only; it is not sent to the server
                // here.
                _log.Warn("Custom flag {0} = {1} is kept locally: no server settings object", flag, value);
            }
        }
    }
}
