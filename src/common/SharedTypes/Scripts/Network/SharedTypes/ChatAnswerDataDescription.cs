/*
 * Holds one selectable answer of a chat, tied to a chat id; serialize sends chatId, answerId, the
 * label text and the answer state in that order.
 */
using Network.Core.BinSaver;
using Protocol;

namespace SharedTypes
{
    public class ChatAnswerDataDescription : IDataStruct
    {
        public uint chatId;
        public uint answerId;
        public string answerLabel;
        public int answerState;

        public ChatAnswerDataDescription()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref chatId);
            saver.Add(ref answerId);
            saver.Add(ref answerLabel);
            saver.Add(ref answerState);
        }
    }
}
