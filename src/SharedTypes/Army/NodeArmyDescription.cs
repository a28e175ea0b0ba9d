using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>An enemy army standing on a node of the player's location, with its respawn cooldown.</summary>
    public class NodeArmyDescription : IDataStruct
    {
        public uint nodeId = uint.MaxValue;
        public ArmyDescription army = new ArmyDescription();
        /// <summary>When the army comes back after being beaten (DateTime.ToBinary()).</summary>
        public long cooldownTime;
        /// <summary>Respawn period in seconds.</summary>
        public int cooldownPeriod;
        /// <summary>PvE challenge the army belongs to, or 0.</summary>
        public uint pveChallengeId;

        public void serialize(ISaver saver)
        {
            saver.Add(ref nodeId);
            saver.Add(ref army);
            saver.Add(ref cooldownTime);
            saver.Add(ref cooldownPeriod);
            saver.Add(ref pveChallengeId);
        }

        public bool isOnCooldown(DateTime now)
        {
            return cooldownTime != 0 && DateTime.FromBinary(cooldownTime) > now;
        }
    }
}
