using System;
using System.Collections.Generic;
using Network.Core.BinSaver;
using SharedTypes;
using SharedTypes.GlobalImpacts;

namespace Protocol
{
    /// <summary>
    /// What other players see of a hero (friends bar, invitations, events): ids, name, level, portrait,
    /// rating, online state and where he is.
    /// </summary>
    public class SimpleHeroDescription : IDataStruct
    {
        public ObjectId heroId = ObjectId.invalidId;
        /// <summary>Game client id of the player.</summary>
        public int clientId;
        /// <summary>Player id in his social network.</summary>
        public string socNetworkId = string.Empty;
        public string name = string.Empty;
        public uint level;
        public int sex;
        /// <summary>Portrait url.</summary>
        public string avatar = string.Empty;
        public string clanChevron = string.Empty;
        /// <summary>PvP title index (text "AS_PvP_Title_" + title).</summary>
        public int title;
        public double eloRating;
        public bool isOnline;
        public bool isInBattle;
        public bool isInPatrolMode;
        public DEVICE_TYPE lastDeviceType = DEVICE_TYPE.UNKNOWN;
        public int lastDeviceSubType;
        /// <summary>Global node where the hero stands.</summary>
        public uint nodeId = uint.MaxValue;
        public List<GlobalImpactDescription> licenses = new List<GlobalImpactDescription>();
        /// <summary>Leadership weight of his active army.</summary>
        public ulong armyWeight;
        /// <summary>His castle garrison (whether his castle can be raided).</summary>
        public ArmyDescription garrisonArmyDescription = new ArmyDescription();

        public void serialize(ISaver saver)
        {
            saver.Add(ref heroId.value);
            saver.Add(ref clientId);
            saver.Add(ref socNetworkId);
            saver.Add(ref name);
            saver.Add(ref level);
            saver.Add(ref sex);
            saver.Add(ref avatar);
            saver.Add(ref clanChevron);
            saver.Add(ref title);
            saver.Add(ref eloRating);
            saver.Add(ref isOnline);
            saver.Add(ref isInBattle);
            saver.Add(ref isInPatrolMode);
            int deviceType = (int)lastDeviceType;
            saver.Add(ref deviceType);
            lastDeviceType = (DEVICE_TYPE)deviceType;
            saver.Add(ref lastDeviceSubType);
            saver.Add(ref nodeId);
            saver.Add(ref licenses);
            saver.Add(ref armyWeight);
            saver.Add(ref garrisonArmyDescription);
        }
    }
}
