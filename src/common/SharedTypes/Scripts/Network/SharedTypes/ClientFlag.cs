/*
 * Pairs a flag type with its value for the binary stream. Clone returns a separate object with the
 * same two numbers, so changing the copy leaves the original alone.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class ClientFlag : IDataStruct 
    {
        public int      flagType;
        public uint     flagValue;

        public ClientFlag() {}

        public ClientFlag Clone() 
        {
            return new ClientFlag
            {
                flagType = flagType,
                flagValue = flagValue,
            };
        }

        public void serialize(ISaver saver) 
        {
            saver.Add(ref flagType);
            saver.Add(ref flagValue);
        }
    }
}
