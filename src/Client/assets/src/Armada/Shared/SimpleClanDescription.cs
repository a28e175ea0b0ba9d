using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// The names of a clan that its founder chose: the full name and the chevron (the short name shown as a tag before
    /// the members' names). A new ClanDescription is made from it.
    /// </summary>
    public class SimpleClanDescription : IDataStruct
    {
        public string name = string.Empty;
        public string chevron = string.Empty;

        public SimpleClanDescription()
        {
        }

        public SimpleClanDescription(string name, string chevron)
        {
            this.name = name ?? string.Empty;
            this.chevron = chevron ?? string.Empty;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref name);
            saver.Add(ref chevron);
        }
    }
}
