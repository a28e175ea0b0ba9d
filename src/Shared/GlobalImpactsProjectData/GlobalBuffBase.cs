using System;
using System.Collections.Generic;
using Common.Logger;

namespace Shared.GlobalImpacts
{
    /// <summary>
    /// Воздействие с параметрами по уровням: наследник читает уровни в свой класс Modifers
    /// (_initLevelModifers) и берёт параметры уровня из uid воздействия (_getModifierByUid(uid &amp; 0xffff)).
    /// Модификаторы по умолчанию ничего не меняют.
    /// </summary>
    public abstract class GlobalBuffBase : GlobalImpactBase
    {
        private static readonly Logger _log = Logger.get(typeof(GlobalBuffBase));

        /// <summary>Параметры по уровням.</summary>
        protected Dictionary<uint, ModifersBase> _modifersByLevel = new Dictionary<uint, ModifersBase>();

        protected GlobalBuffBase()
        {
        }

        public virtual double getMoneyBattleBonusRelModifer(uint uid)
        {
            return 0.0;
        }

        /// <summary>Относительная прибавка очков войны за бой.</summary>
        public virtual double getWarPointsBattleBonusRelModifer(uint uid)
        {
            return 0.0;
        }

        public virtual double getExpBattleBonusRelModifer(uint uid)
        {
            return 0.0;
        }

        /// <summary>Абсолютная прибавка опыта за бой.</summary>
        public virtual int getExpBattleBonusAbsModifer(uint uid)
        {
            return 0;
        }

        public virtual double getMaxMoralAbsModifier(uint uid)
        {
            return 0.0;
        }

        public virtual double getRestoreMoralTimeModifier(uint uid)
        {
            return 0.0;
        }

        public override int getDuration(uint uid)
        {
            ModifersBase mod = _getModifierByUid(uid & 0xffff);
            return mod != null ? mod.duration : 0;
        }

        /// <summary>Параметры уровня; null (с ошибкой в лог), если такого уровня нет.</summary>
        protected ModifersBase _getModifierByUid(uint uLevel)
        {
            ModifersBase retVal = null;
            if (_modifersByLevel == null || !_modifersByLevel.TryGetValue(uLevel, out retVal))
            {
                _log.Error("{0}: no modifiers for level {1}", dataName, uLevel);
            }
            return retVal;
        }

        /// <summary>
        /// Создаёт параметры каждого численного уровня из impactParams и заполняет их initFunc.
        /// </summary>
        protected void _initLevelModifers<T>(ImpactParamsStrings impactParams, out Dictionary<uint, ModifersBase> modifersByLevel,
            Action<T, string, ImpactParamsStrings> initFunc) where T : ModifersBase, new()
        {
            modifersByLevel = new Dictionary<uint, ModifersBase>();
            foreach (string strLevel in impactParams.getLevelsNamesList())
            {
                uint level;
                if (!uint.TryParse(strLevel, out level))
                {
                    _log.Warn("{0}: level name '{1}' is not a number, skipped", dataName, strLevel);
                    continue;
                }
                T modifers = new T();
                modifers.level = level;
                initFunc(modifers, strLevel, impactParams);
                modifersByLevel[level] = modifers;
            }
            if (modifersByLevel.Count == 0)
            {
                _log.Error("{0}: no levels in data", dataName);
            }
        }

        /// <summary>Общие для всех воздействий параметры уровня.</summary>
        protected void _modifersInitFunc(ModifersBase modifers, string strLevel, ImpactParamsStrings impactParams)
        {
            int duration;
            if (impactParams.getImpactParamAsInteger(strLevel, ModifersBase.DURATION, out duration))
            {
                modifers.duration = duration;
            }
            else if (isTimeLimited)
            {
                _errorCantReadModifer(ModifersBase.DURATION);
            }
        }

        protected void _errorCantReadModifer(string name)
        {
            _log.Error("{0}: can't read modifier '{1}'", dataName, name);
        }
    }
}
