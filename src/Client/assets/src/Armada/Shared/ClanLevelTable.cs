/*
 * Loads clan levels from a storage folder and maps a clan's points to a level and its data. The
 * constructor reads one Entry per child folder through _load and _loadEntry. _init then sorts the
 * entries by level and checks that levels run 1..N without gaps and that minPoints strictly rises.
 * isInit is true only when both steps succeed. While it is false, the public lookups log an error
 * and return 1 or null; otherwise they rely on the entry at index i having level i + 1.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace SharedTypes
{
    public class ClanLevelTable
    {
        /// <summary>
        /// One level row. It cannot be changed after construction because its setters are private.
        /// </summary>
        public class Entry
        {
            public Entry(uint level, long minPoints, uint licenseItemId, uint cost)
            {
                this.level = level;
                this.minPoints = minPoints;
                this.licenseItemId = licenseItemId;
                this.cost = cost;
            }

            public uint level { get; private set; }
            public long minPoints { get; private set; }
            public uint licenseItemId { get; private set; }
            public uint cost { get; private set; }
        }

        private readonly static Logger _log = Logger.get(typeof(ClanLevelTable));
        /// <summary>
        /// Item names read from each entry's folder in _loadEntry.
        /// </summary>
        private const string STR_LEVEL = "level";
        private const string STR_MIN_POINTS = "min_points";
        private const string STR_LICENCE = "license_item_id";
        private const string STR_COST = "cost";

        public bool isInit { get; private set; }
        private List<Entry> _dataList; //index + 1 == level

        /// <summary>
        /// A failed _load logs a fatal error and can leave _dataList null or partly filled. isInit
        /// then stays false, so the public methods never read _dataList.
        /// </summary>
        public ClanLevelTable(CStorageFolder folder)
        {
            isInit = false;
            if (_load(folder))
            {
                isInit = _init();
            }
            else
            {
                _log.FatalA(".ctor(): Can't loading data for initialising.");
            }
        }

        public uint getMaxLevel()
        {
            if (!isInit)
            {
                _log.Error("getMaxLevel(): instance not inited.");
                return 1;
            }
            // After _init this is the last sorted entry, so the result equals the number of
            // levels.
            return _dataList[_dataList.Count - 1].level;
        }
        public uint getLevelByPoints(long currPoints)
        {
            if (!isInit)
            {
                _log.Error("getLevelByPoints(): instance not inited.");
                return 1;
            }
            // В случае если нет ошибочных данных - очень не оптимальная по скорости работы версия, но наиболее надёжная
            if (_dataList.Count == 1)
            {
                // A single level has no band to test, so it is returned directly.
                return _dataList[0].level;
            }

            // Проверяем вхождения currPoints в отрезки между minPoints
            for (Int32 dataIndex = 0, secondIndex = 1; secondIndex < _dataList.Count; ++dataIndex, ++secondIndex)
            {
                // Level i covers points from its own minPoints up to, but not including, the next
                // level's minPoints. With minPoints 0, 100 and 250 for levels 1-3, a value of 150
                // falls in [100, 250) and gives level 2. A value of 250 or more matches no band
                // and falls through to level 3.
                if (currPoints >= _dataList[dataIndex].minPoints && currPoints < _dataList[secondIndex].minPoints)
                {
                    return _dataList[dataIndex].level;
                }
            }
            // В случае если уровень не найден — возвращаем максимальный
            return _dataList[_dataList.Count - 1].level;
        }
        public Entry getDataByLevel(uint level)
        {
            if (!isInit)
            {
                _log.Error("getDataByLevel(): instance not inited.");
                return null;
            }
            return _getDataByLevel(level);
        }

        private Entry _getDataByLevel(uint level)
        {
            // Valid levels are 1..Count, because _init proved the sorted levels are exactly 1..N.
            // Level 0 or anything above Count logs an error and returns null.
            if (level < 1 || level > _dataList.Count)
            {
                _log.Error("_getDataByLevel(): unknown level = {0}", level);
                return null;
            }
            return _dataList[(int)level - 1];
        }

        private bool _init()
        {
            if (_dataList.Count == 0)
            {
                _log.Error("_init(): init data not found.");
                return false; // эммм как то тупо тогда работать. пусть лучше ошибку кидает
            }
            if (_dataList.Count == 1)
            {
                // В принципе, так тоже можно работать, но...
                _log.Warn("_init(): found only one clan level.");
            }
            // Сортируем по возрастанию - чтобы потом норм бегать по циклу
            _dataList.Sort(delegate(Entry e1, Entry e2)
            {
                return e1.level > e2.level
                    ? 1
                    : e1.level < e2.level
                    ? -1
                    : 0;
            });
            // Проверяем, что уровни идут подряд
            uint levelCandidat = 1;
            // Levels 1, 2, 4 fail at i=2, which reports level 3 missing. A duplicate such as 1, 1,
            // 2 fails at i=1, which reports level 2.
            for (int i = 0; i < _dataList.Count; ++i)
            {
                if (levelCandidat != _dataList[i].level)
                {
                    _log.Error("_init(): level={0} not found", levelCandidat);
                    return false;
                }
                ++levelCandidat;
            }
            // Проверяем, что minPoints каждый уровень возрастает
            long oldMinPoints = _dataList[0].minPoints;
            for (int i = 1; i < _dataList.Count; ++i)
            {
                // Equal minPoints also fail, so each level needs strictly more points than the one
                // before. getLevelByPoints relies on this so that no band is empty.
                if (oldMinPoints >= _dataList[i].minPoints)
                {
                    _log.Error("_init(): minPoints={0} for level={1} more or equal minPoints={2} for level={3}",
                        oldMinPoints, _dataList[i-1].level, _dataList[i].minPoints, _dataList[i].level);
                    return false;
                }
                oldMinPoints = _dataList[i].minPoints;
            }
            return true;
        }

        private bool _load(CStorageFolder folder)
        {
            bool retval = false;
            if (folder == null)
            {
                _log.ErrorA("_load(): folder not found");
            }
            else if (folder.Count == 0)
            {
                _log.ErrorA("_load(): folder '{0}' is empty", folder.Name);
            }
            else
            {
                // Each child of the folder must itself be a folder, since the cast throws for any
                // other item type. Loading stops at the first bad entry, and the result is then
                // false.
                _dataList = new List<Entry>(folder.Count);
                bool wasError = false;
                for (int i = 0; i < folder.Count; ++i)
                {
                    CStorageItem item = folder.GetItem(i);
                    Entry entry = null;
                    if (_loadEntry((CStorageFolder)item, out entry))
                    {
                        _dataList.Add(entry);
                    }
                    else
                    {
                        _log.ErrorA("_load(): error while loading entry index={0} in folder '{1}'", i, folder.Name);
                        wasError = true;
                        break;
                    }
                }
                retval = !wasError;
            }
            return retval;
        }

        private bool _loadEntry(CStorageFolder folder, out Entry entry)
        {
            entry = null;
            bool retval = false;
            if (folder == null)
            {
                _log.Error("_loadEntry(): folder is null.");
            }
            else
            {
                // Each fallback value passed to the GetItemAs calls is treated as missing or bad
                // data. These are 0 for level, Int64.MaxValue for min_points, and UInt32.MaxValue
                // for license_item_id and cost, so those exact values cannot be used as real data.
                uint level = folder.GetItemAsUInt(STR_LEVEL, 0);
                if (level < 1)
                {
                    _log.Error("_loadEntry(): incorrect data for item name='{0}'", STR_LEVEL);
                }
                else
                {
                    long minPoints = folder.GetItemAsInt64(STR_MIN_POINTS, Int64.MaxValue);
                    if (minPoints == Int64.MaxValue)
                    {
                        _log.Error("_loadEntry(): incorrect data for item name='{0}'", STR_MIN_POINTS);
                    }
                    else
                    {
                        uint licenseItemId = folder.GetItemAsUInt(STR_LICENCE, UInt32.MaxValue);
                        if (licenseItemId == UInt32.MaxValue)
                        {
                            _log.Error("_loadEntry(): incorrect data for item name='{0}'", STR_LICENCE);
                        }
                        else
                        {
                            uint cost = folder.GetItemAsUInt(STR_COST, UInt32.MaxValue);
                            if (cost == UInt32.MaxValue)
                            {
                                _log.Error("_loadEntry(): incorrect data for item name='{0}'", STR_COST);
                            }
                            else
                            {
                                // Всё получилось!
                                entry = new Entry(level, minPoints, licenseItemId, cost);
                                retval = true;
                            }
                        }
                    }
                }
            }
            return retval;
        }
    }
}
