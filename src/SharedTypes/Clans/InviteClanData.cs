/*
 * Carries a clan invitation to the player: the clan's id and both of its names, then the inviting
 * hero's id and name. serialize writes them in that order so both ends read them alike.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Event data: a hero invites the player into his clan.</summary>
    public class InviteClanData : IDataStruct
    {
        public ulong clanId;
        public string fullClanName = string.Empty;
        public string shortClanName = string.Empty;
        /// <summary>The inviting hero.</summary>
        public ulong heroId;
        public string heroName = string.Empty;

        public void serialize(ISaver saver)
        {
            saver.Add(ref clanId);
            saver.Add(ref fullClanName);
            saver.Add(ref shortClanName);
            saver.Add(ref heroId);
            saver.Add(ref heroName);
        }
    }
}
