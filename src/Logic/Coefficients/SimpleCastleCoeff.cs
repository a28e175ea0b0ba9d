using System;
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace Logic
{
    /// <summary>
    /// Коэффициенты простого замка из rpg_params.xml/simple_castle: по папке на уровень замка
    /// (сколько золота шахта даёт в час, сколько его помещается в хранилище, какую долю может унести
    /// нападающий). Пустая папка - замок без коэффициентов уровней (значения по умолчанию).
    /// </summary>
    public class SimpleCastleCoeff
    {
        private static readonly Logger _log = Logger.get(typeof(SimpleCastleCoeff));

        public class Level
        {
            public uint level;
            public uint goldPerHour;
            public uint goldLimit;
            /// <summary>Доля золота хранилища, которую уносит победивший нападающий (0..1).</summary>
            public float stolenGoldPart;
        }

        private readonly List<Level> _levels = new List<Level>();

        public List<Level> levels
        {
            get { return _levels; }
        }

        /// <summary>Коэффициенты уровня (или ближайшего меньшего); null - уровней нет.</summary>
        public Level getLevel(uint level)
        {
            Level result = null;
            foreach (Level l in _levels)
            {
                if (l.level <= level && (result == null || l.level > result.level))
                {
                    result = l;
                }
            }
            return result;
        }

        /// <summary>Читает уровни; false - в данных ошибка (уровень дважды, доля вне 0..1).</summary>
        public bool loadData(CStorageFolder folder)
        {
            _levels.Clear();
            if (folder == null)
            {
                return true;
            }
            foreach (CStorageItem item in folder.Items)
            {
                CStorageFolder node = item as CStorageFolder;
                if (node == null)
                {
                    continue;
                }
                Level level = new Level
                {
                    level = node.GetItemAsUInt("level"),
                    goldPerHour = node.GetItemAsUInt("goldPerHour"),
                    goldLimit = node.GetItemAsUInt("goldLimit"),
                    stolenGoldPart = node.GetItemAsFloat("stolenGoldPart", 0f)
                };
                if (_levels.Exists(l => l.level == level.level))
                {
                    _log.Error("Simple castle level {0} is described twice", level.level);
                    return false;
                }
                if (level.stolenGoldPart < 0f || level.stolenGoldPart > 1f)
                {
                    _log.Error("Simple castle level {0}: stolenGoldPart {1} is out of 0..1", level.level, level.stolenGoldPart);
                    return false;
                }
                _levels.Add(level);
            }
            _levels.Sort((a, b) => a.level.CompareTo(b.level));
            return true;
        }
    }
}
