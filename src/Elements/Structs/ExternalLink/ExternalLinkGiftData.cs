/*
 * Carries an item gift for an external link event in binary form; the event type is stored as an
 * int for the saver and written between itemId and isSilent.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class ExternalLinkGiftData : IDataStruct
    {
        public uint itemId;
        public bool isSilent = false;
        
        private int _type;
        public ExternalLinkEventType eventType {
            get { return (ExternalLinkEventType) (_type); }
            set { _type = (int)value; }
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref itemId);
            saver.Add(ref _type);
            saver.Add(ref isSilent);
        }
    }
}
