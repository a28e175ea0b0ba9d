using System;
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace Logic
{
    /// <summary>
    /// Арены для боёв рейда (асинхронного PvP) из rpg_params.xml/asynch_pvp_battle: по папке на арену
    /// (сцена, уровни героя, для которых она годится, вес при случайном выборе). Пустая папка - арен нет,
    /// и бой идёт на арене узла.
    /// </summary>
    public class AsyncPvpArenaList
    {
        private static readonly Logger _log = Logger.get(typeof(AsyncPvpArenaList));

        public class Arena
        {
            public string scene = string.Empty;
            public uint minLevel;
            public uint maxLevel = uint.MaxValue;
            public uint weight = 1;

            public bool fitsLevel(uint level)
            {
                return minLevel <= level && level <= maxLevel;
            }
        }

        private readonly List<Arena> _arenas = new List<Arena>();

        public List<Arena> arenas
        {
            get { return _arenas; }
        }

        /// <summary>Читает арены; false - в данных ошибка (арены без сцены пропущены).</summary>
        public bool loadData(CStorageFolder folder)
        {
            _arenas.Clear();
            if (folder == null)
            {
                return true;
            }
            bool ok = true;
            foreach (CStorageItem item in folder.Items)
            {
                CStorageFolder node = item as CStorageFolder;
                if (node == null)
                {
                    continue;
                }
                Arena arena = new Arena
                {
                    scene = node.GetItemAsString("scene"),
                    minLevel = node.GetItemAsUInt("minLevel", 0),
                    maxLevel = node.GetItemAsUInt("maxLevel", uint.MaxValue),
                    weight = node.GetItemAsUInt("weight", 1)
                };
                if (string.IsNullOrEmpty(arena.scene) || arena.minLevel > arena.maxLevel)
                {
                    _log.Error("Async PvP arena '{0}' is described wrong", arena.scene);
                    ok = false;
                    continue;
                }
                _arenas.Add(arena);
            }
            return ok;
        }

        /// <summary>Случайная (по весам) арена для героя этого уровня; null - подходящих нет.</summary>
        public Arena getArena(uint level, Random random)
        {
            List<Arena> fit = _arenas.FindAll(a => a.fitsLevel(level) && a.weight > 0);
            if (fit.Count == 0)
            {
                return null;
            }
            long total = 0;
            foreach (Arena arena in fit)
            {
                total += arena.weight;
            }
            long pick = (long)(random.NextDouble() * total);
            foreach (Arena arena in fit)
            {
                if (pick < arena.weight)
                {
                    return arena;
                }
                pick -= arena.weight;
            }
            return fit[fit.Count - 1];
        }
    }
}
