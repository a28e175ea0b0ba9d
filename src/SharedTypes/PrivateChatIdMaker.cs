/*
 * Builds one 64-bit id for a pair of clients by putting the smaller id in the high 32 bits, so
 * (7,3) and (3,7) both give 3<<32|7 = 12884901895.
 */
using System;
namespace SharedTypes
{
    class PrivateChatIdMaker
    {
        public PrivateChatIdMaker()
        {
        }

        static long _makeId(long clientId, long clientId2)
        {
            return (clientId << 32) | clientId2;
        }

        public static long makeRequestId(Int32 clientId, Int32 clientId2)
        {
            if (clientId < clientId2)
                return _makeId(clientId, clientId2);
            else
                return _makeId(clientId2, clientId);
        }
    }
}
