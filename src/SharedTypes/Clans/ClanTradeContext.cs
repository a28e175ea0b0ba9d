using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// Answer to a request to create or rename a clan: whether the names are accepted, and the purchase
    /// context to buy the action with.
    /// </summary>
    public class ClanTradeContext : IDataStruct
    {
        public ClanActionErrorCode errorCode = ClanActionErrorCode.UnknownError;
        public string tradeContext = string.Empty;

        public void serialize(ISaver saver)
        {
            int code = (int)errorCode;
            saver.Add(ref code);
            errorCode = (ClanActionErrorCode)code;
            saver.Add(ref tradeContext);
        }
    }
}
