using System;
using Common.Logger;
using Storage;
using SharedTypes.GlobalImpacts;
using ZENRAVIA.Server.Times;

namespace Shared.GlobalImpacts
{
    /// <summary>
    /// Вид глобального воздействия на героя (бафф, лицензия): его статические данные по уровням
    /// из GlobalBuffs/&lt;имя класса&gt; и правила, по которым GlobalImpactsCollection создаёт и продлевает
    /// воздействия (GlobalImpactDescription) этого вида.
    /// </summary>
    public abstract class GlobalImpactBase
    {
        private static readonly Logger _log = Logger.get(typeof(GlobalImpactBase));

        public const string LEVELS_FOLDER = "levels";

        protected GlobalImpactBase()
        {
        }

        /// <summary>GlobalImpactsIds этого вида (старшие 16 бит uid воздействия).</summary>
        public abstract short globalImpactId { get; }

        /// <summary>Действует ли воздействие ограниченное время (до GlobalImpactDescription.expDateTime).</summary>
        public abstract bool isTimeLimited { get; }

        /// <summary>Показывать ли воздействие в полоске баффов героя (HeroInfoBarWidget).</summary>
        public virtual bool showInBuffsBar
        {
            get { return true; }
        }

        /// <summary>Имя данных воздействия: файл GlobalBuffs/&lt;имя&gt;.xml, он же вложенная папка общей папки баффов.</summary>
        public virtual string dataName
        {
            get { return GetType().Name; }
        }

        /// <summary>Относительная прибавка лидерства (0.1 - +10%) на уровне uid.</summary>
        public virtual double getLeadershipRelModifer(uint uid)
        {
            return 0.0;
        }

        /// <summary>Абсолютная прибавка лидерства на уровне uid.</summary>
        public virtual double getLeadershipAbsModifer(uint uid)
        {
            return 0.0;
        }

        /// <summary>Длительность воздействия уровня uid, секунды (0 - не задана).</summary>
        public abstract int getDuration(uint uid);

        /// <summary>
        /// Читает данные из дерева баффов: при isFolder данные этого вида - вложенная папка dataName,
        /// иначе сама папка data.
        /// </summary>
        public bool initFromStorageFolder(CStorageFolder data, bool isFolder)
        {
            if (data == null)
            {
                _log.Error("GlobalImpactBase.initFromStorageFolder(): no data for {0}", dataName);
                return false;
            }
            CStorageFolder own = isFolder ? data.GetFolder(dataName) : data;
            if (own == null)
            {
                _log.Error("GlobalImpactBase.initFromStorageFolder(): folder '{0}' not found in '{1}'", dataName, data.Name);
                return false;
            }

            ImpactParamsStrings impactParams = new ImpactParamsStrings();
            if (!_readParams(own, impactParams))
            {
                return false;
            }
            return _init(impactParams);
        }

        /// <summary>
        /// Читает данные из ресурсов: dataPath - папка данных баффов (isFolder) или сама таблица этого вида.
        /// </summary>
        public bool initFromFile(string dataPath, bool isFolder)
        {
            string name = isFolder ? dataPath.TrimEnd('/') + "/" + dataName : dataPath;
            CStorageFolder folder = ResourceLoader.loadData(name);
            if (folder == null)
            {
                _log.Error("GlobalImpactBase.initFromFile(): can't load '{0}'", name);
                return false;
            }
            return initFromStorageFolder(folder, false);
        }

        /// <summary>Новое воздействие уровня uid, начинающееся сейчас.</summary>
        public virtual GlobalImpactDescription createImpact(uint uid)
        {
            int now = TimeManager.getUnixTime();
            int exp = int.MaxValue;
            if (isTimeLimited)
            {
                int duration = getDuration(uid);
                if (duration <= 0)
                {
                    _log.Error("GlobalImpactBase.createImpact(): no duration for time limited impact {0}, level {1}", dataName, uid & 0xffff);
                    return null;
                }
                exp = now + duration;
            }
            return new GlobalImpactDescription(uid, now, exp);
        }

        /// <summary>
        /// Продлевает (extraTime > 0) или сокращает воздействие. Сокращение - только при forceReduce.
        /// Истёкшее воздействие продлевается от текущего момента.
        /// </summary>
        public virtual bool prolongateImpact(GlobalImpactDescription impact, int extraTime, bool forceReduce)
        {
            if (impact == null || !isTimeLimited)
            {
                return false;
            }
            if (extraTime < 0 && !forceReduce)
            {
                _log.Warn("GlobalImpactBase.prolongateImpact(): reducing impact {0} needs forceReduce", impact.impactId);
                return false;
            }
            int now = TimeManager.getUnixTime();
            int from = extraTime > 0 ? Math.Max(now, impact.expDateTime) : impact.expDateTime;
            impact.expDateTime = (int)Math.Min((long)int.MaxValue, (long)from + extraTime);
            return true;
        }

        protected abstract bool _init(ImpactParamsStrings impactParams);

        /// <summary>Параметры уровней: каждая папка levels/&lt;уровень&gt; - пары имя/значение (значения строками).</summary>
        private bool _readParams(CStorageFolder folder, ImpactParamsStrings impactParams)
        {
            CStorageFolder levels = folder.GetFolder(LEVELS_FOLDER);
            if (levels == null || levels.Count == 0)
            {
                _log.Error("GlobalImpactBase: no '{0}' in data of {1}", LEVELS_FOLDER, dataName);
                return false;
            }
            foreach (CStorageItem levelItem in levels.Items)
            {
                CStorageFolder level = levelItem as CStorageFolder;
                if (level == null)
                {
                    continue;
                }
                var levelParams = impactParams.getImpactParamsByLevel(level.Name);
                foreach (CStorageItem param in level.Items)
                {
                    if (!param.IsFolder)
                    {
                        levelParams[param.Name] = param.asString();
                    }
                }
            }
            return true;
        }
    }
}
