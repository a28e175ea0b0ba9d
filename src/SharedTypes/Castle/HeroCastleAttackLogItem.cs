using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// Нападение на замок героя: кто напал, отбился ли замок (isWin), что нападавший унёс или потерял
    /// (changedResource), на сколько изменился рейтинг, можно ли напасть в ответ.
    /// </summary>
    public class HeroCastleAttackLogItem : IDataStruct
    {
        public string logId = string.Empty;
        public ulong aggressorHeroId;
        /// <summary>unix-время нападения.</summary>
        public int time;
        /// <summary>Замок отбился (нападавший проиграл).</summary>
        public bool isWin;
        public bool disableCounterAttack;
        public double deltaEloRating;
        public List<CastleResource> changedResource = new List<CastleResource>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref logId);
            saver.Add(ref aggressorHeroId);
            saver.Add(ref time);
            saver.Add(ref isWin);
            saver.Add(ref disableCounterAttack);
            saver.Add(ref deltaEloRating);
            saver.Add(ref changedResource);
        }
    }
}
