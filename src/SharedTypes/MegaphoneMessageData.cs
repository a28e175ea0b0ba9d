using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// Data from DB about megaphone message.
    /// </summary>
    public class MegaphoneMessageData : IDataStruct
    {
        /// <summary>
        /// Text of message
        /// </summary>
        public string message;

        /// <summary>
        /// Duration of megaphone message in seconds
        /// </summary>
        public int duration;

        /// <summary>
        /// Period of megaphone message in seconds
        /// </summary>
        public int period;

        /// <summary>
        /// UNIX time which defines time (UTC) when message starts play
        /// </summary>
        public int start_time;

        /// <summary>
        /// Id from DB (ObjectId in string representation) 
        /// Used to resend messages when changes in DB happened
        /// </summary>
        public string task_id;

        #region IDataStruct implementation
        /// <summary>
        /// Fields are written in declaration order: a string, three ints, then a string. Any reader
        /// must use the same order and types.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref message);
            saver.Add(ref duration);
            saver.Add(ref period);
            saver.Add(ref start_time);
            saver.Add(ref task_id);
        }
        #endregion
    }
}
