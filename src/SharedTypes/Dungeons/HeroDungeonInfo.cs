/*
 * Tracks one dungeon request: which friends accepted it, how many are required, and its request
 * id. Bought slots are stored in the accepted list as Int32.MinValue placeholders.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;


namespace SharedTypes
{

    public class HeroDungeonInfo : IDataStruct
    {
        public uint nodeId;
        public uint armyId;
        public List<int> acceptedClients;
        public int limitCount;

        public string requestId;

        [BsonIgnore]
        public bool serializeRequestId = true;

        public int getAcceptedRequests()
        {
            return (acceptedClients == null) ? 0 : acceptedClients.Count;
        }

        public bool canStartBattle()
        {
            // Bought placeholders count as accepted, so a request filled partly by purchase can
            // still start.
            return getAcceptedRequests() >= limitCount;
        }

        public int getNeededFriends()
        {
            return limitCount - getAcceptedRequests();
        }

        /// <summary>
        /// Positive ids are real clients; a non-positive value encodes a purchase count as its
        /// offset from Int32.MinValue, so Int32.MinValue + 3 buys 3 slots.
        /// </summary>
        public void addFriend(int clientId)
        {
            if (acceptedClients == null)
            {
                acceptedClients = new List<int>();
            }

            if (clientId > 0) // Client
            {
                acceptedClients.Add(clientId);
            } else 
            {
                int buyCount = clientId - Int32.MinValue;
                _setBuyingFriends(buyCount);
            }

        }

        private void _setBuyingFriends(int buyCount)
        {
            // Only the slots still needed get new placeholders; if more were bought than needed,
            // the last buyCount entries become placeholders, replacing accepted clients. Example:
            // limit 3, list [5, 7] and 3 bought appends one placeholder, then overwrites all three
            // entries.
            int count = Math.Min(buyCount, getNeededFriends());
            for (int i = 0; i < count; i++)
            {
                acceptedClients.Add(Int32.MinValue);
            }

            if (buyCount > count)
            {
                int buyCountToChange = getAcceptedRequests() - buyCount;

                if (buyCountToChange < 0)
                    buyCountToChange = 0;
                
                for (int i = getAcceptedRequests() - 1; i >= buyCountToChange; i--)
                {
                    acceptedClients[i] = Int32.MinValue;
                }
            }
        }
        
        public void serialize(ISaver saver)
        {
            saver.Add(ref nodeId);
            saver.Add(ref armyId);
            saver.Add(ref acceptedClients);
            saver.Add(ref limitCount);
            // When writing with serializeRequestId off, an empty string takes the request id's
            // place, so the layout stays the same for readers, which always read requestId.
            if (!saver.isReader())
            {
                if (serializeRequestId)
                {
                    saver.Add(ref requestId);
                }
                else
                {
                    string requestIdTemp = String.Empty;
                    saver.Add(ref requestIdTemp);
                }
            } else {
                saver.Add(ref requestId);
            }
        }

        public HeroDungeonSimpleInfo getSimpleInfo()
        {
            return new HeroDungeonSimpleInfo {nodeId = nodeId, armyId = armyId};
        }
    }
}
