/*
 * Holds the mail list of attacks on the hero's castle. setAttackLog rebuilds the list from a full
 * server log, and until it first runs, the attackLog getter loads the log from the castle in
 * playerData. The ids of removed entries stay in _removedIds for the life of the manager, so a
 * later full log cannot bring them back. Each change goes through _raiseChanged, which calls the
 * subscribers and refreshes the mail button.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using SharedTypes;

namespace Logic
{
    /// <summary>
    /// Журнал нападений на замок героя для почты: записи присылает сервер (целиком при входе и при изменениях),
    /// герой читает их, нападает в ответ или убирает. Отбитые нападения (isWin) убираются, когда почту закрывают.
    /// </summary>
    public class CastleAttackLogManager
    {
        private static readonly Logger _log = Logger.get(typeof(CastleAttackLogManager));

        /// <summary>Запись журнала в почте.</summary>
        public class IncomingCastleLog
        {
            public IncomingCastleLog(HeroCastleAttackLogItem message)
            {
                this.message = message;
            }

            public HeroCastleAttackLogItem message;
        }

        public delegate void onIncomingCastleAttackLogChangedFunc();
        private event onIncomingCastleAttackLogChangedFunc _onIncomingCastleAttackLogChanged;

        private readonly LogicSession _session;
        private readonly List<IncomingCastleLog> _attackLog = new List<IncomingCastleLog>();
        private readonly HashSet<string> _removedIds = new HashSet<string>();
        /// <summary>
        /// Becomes true on the first setAttackLog, including the one the getter triggers. After
        /// that the getter no longer reads player data.
        /// </summary>
        private bool _hasServerLog;

        public CastleAttackLogManager(LogicSession session)
        {
            _session = session;
        }

        /// <summary>Ждём ответа сервера (ответное нападение); кнопки заблокированы.</summary>
        public bool waitForServerOperation { get; internal set; }

        /// <summary>Записи журнала, которые герой ещё не убрал (новые - первыми).</summary>
        public List<IncomingCastleLog> attackLog
        {
            get
            {
                // If any link in this chain is null, the list stays empty and the load is tried
                // again on the next access.
                if (!_hasServerLog && _session != null && _session.playerData != null &&
                    _session.playerData.castle != null && _session.playerData.castle.attackLog != null)
                {
                    setAttackLog(_session.playerData.castle.attackLog);
                }
                return _attackLog;
            }
        }

        public void SubscribeOnIncomingCastleAttackLogChanged(onIncomingCastleAttackLogChangedFunc callback)
        {
            _onIncomingCastleAttackLogChanged += callback;
        }

        public void UnsubscribeOnIncomingCastleAttackLogChanged(onIncomingCastleAttackLogChangedFunc callback)
        {
            _onIncomingCastleAttackLogChanged -= callback;
        }

        /// <summary>Журнал целиком от сервера; записи, которые герой уже убрал, не возвращаются.</summary>
        public void setAttackLog(HeroCastleAttackLog log)
        {
            // Set even for a null log, so an empty log counts as loaded.
            _hasServerLog = true;
            _attackLog.Clear();
            if (log != null && log.items != null)
            {
                foreach (HeroCastleAttackLogItem item in log.items)
                {
                    if (item != null && !_removedIds.Contains(item.logId))
                    {
                        _attackLog.Add(new IncomingCastleLog(item));
                    }
                }
                // Newest entries first, compared by time.
                _attackLog.Sort((a, b) => b.message.time.CompareTo(a.message.time));
            }
            // Raised even when the rebuilt list equals the old one.
            _raiseChanged();
        }

        public HeroCastleAttackLogItem findMessage(string logId)
        {
            // Goes through the getter, so a lookup made before any server log first loads it.
            // Returns the first entry with that id.
            IncomingCastleLog log = attackLog.Find(l => l.message.logId == logId);
            return log != null ? log.message : null;
        }

        public void removeMessage(string logId)
        {
            // The id is remembered even if no entry has it now, so an entry with that id arriving
            // later is filtered out.
            _removedIds.Add(logId);
            if (_attackLog.RemoveAll(l => l.message.logId == logId) > 0)
            {
                _raiseChanged();
            }
        }

        /// <summary>Убирает отбитые нападения (в них не на что отвечать); notify - известить подписчиков.</summary>
        public void removeWinMessages(bool notify)
        {
            List<IncomingCastleLog> wins = attackLog.FindAll(l => l.message.isWin);
            foreach (IncomingCastleLog log in wins)
            {
                _removedIds.Add(log.message.logId);
                _attackLog.Remove(log);
            }
            // With notify false, entries are removed without the event or a mail button refresh.
            if (wins.Count > 0 && notify)
            {
                _raiseChanged();
            }
        }

        /// <summary>Убирает весь журнал из почты.</summary>
        public void removeAllMessages()
        {
            foreach (IncomingCastleLog log in attackLog)
            {
                _removedIds.Add(log.message.logId);
            }
            _attackLog.Clear();
            // Raised even when the list was already empty.
            _raiseChanged();
        }

        public bool hasIncomingLogMessages()
        {
            return getIncomingLogMessageCount() > 0;
        }

        public int getIncomingLogMessageCount()
        {
            return attackLog.Count;
        }

        private void _raiseChanged()
        {
            if (_onIncomingCastleAttackLogChanged != null)
            {
                _onIncomingCastleAttackLogChanged();
            }
            // The mail button is refreshed only while the location and its form exist.
            if (_session != null && _session.location != null && _session.location.form != null)
            {
                _session.location.form.updateMailBtn();
            }
        }
    }
}
