using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// Answer of RICastleManager.onGetBoosterCooldownContext: the trade context string that the purchase then sends
    /// </summary>
    public class BoosterContextResult : IDataStruct
    {
        public string tradeContext;

        public void serialize(ISaver saver)
        {
            saver.Add(ref tradeContext);
        }
    }
}
