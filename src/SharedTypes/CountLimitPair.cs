/*
 * Pairs a node id with a count and a limit, serialized in that order.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class CountLimitPair : IDataStruct
	{
		public uint nodeId;
		public uint count;
		public uint limit;
		public void serialize (ISaver saver)
		{
			saver.Add (ref nodeId);
			saver.Add (ref count);
			saver.Add (ref limit);
		}
	}
}
