using System;
using System.Collections.Generic;
using Common.Logger;
using SharedTypes;

namespace Logic
{
    /// <summary>
    /// Соперник для рейда (асинхронного PvP), которого подобрал сервер. Запрашивается один раз и хранится,
    /// пока его не сбросят (нападение начато, сервер сменил соперника, бой окончен): тогда следующий
    /// GetOpponent спросит сервер снова. Пока ответа нет, все просящие ждут один запрос.
    /// </summary>
    public class APvpCache
    {
        private static readonly Logger _log = Logger.get(typeof(APvpCache));

        private readonly LogicSession _session;
        private readonly List<Action<BattleHeroDescription>> _waiting = new List<Action<BattleHeroDescription>>();
        private BattleHeroDescription _opponent;
        private bool _requesting;
        private int _generation;

        public APvpCache(LogicSession session)
        {
            _session = session;
        }

        /// <summary>Соперник в кеше (null - его ещё нет или он сброшен).</summary>
        public BattleHeroDescription opponent
        {
            get { return _opponent; }
        }

        /// <summary>Отдаёт соперника: из кеша или спросив сервер. null - сервер соперника не нашёл.</summary>
        public void GetOpponent(Action<BattleHeroDescription> callback)
        {
            if (_opponent != null)
            {
                if (callback != null)
                {
                    callback(_opponent);
                }
                return;
            }

            if (callback != null)
            {
                _waiting.Add(callback);
            }
            if (_requesting)
            {
                return;
            }
            if (_session == null || _session.serverLocation == null)
            {
                _finish(null);
                return;
            }

            _requesting = true;
            int generation = _generation;
            _session.serverLocation.getApvpOpponent(delegate(BattleHeroDescription result, int status)
            {
                _requesting = false;
                if (status != 0)
                {
                    _log.Error("getApvpOpponent failed, status {0}", status);
                    result = null;
                }
                if (generation == _generation)
                {
                    _opponent = result;
                }
                _finish(result);
            });
        }

        /// <summary>Сбрасывает соперника: следующий GetOpponent спросит сервер.</summary>
        public void Discard()
        {
            _opponent = null;
            ++_generation;
        }

        private void _finish(BattleHeroDescription result)
        {
            List<Action<BattleHeroDescription>> waiting = new List<Action<BattleHeroDescription>>(_waiting);
            _waiting.Clear();
            foreach (Action<BattleHeroDescription> callback in waiting)
            {
                callback(result);
            }
        }
    }
}
