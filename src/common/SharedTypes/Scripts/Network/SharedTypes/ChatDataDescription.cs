/*
 * Describes one chat exchange with an actor about a quest: header, voice and close texts, plus a
 * list of ChatAnswerDataDescription entries. serialize sends the ids and quest state first, then
 * the texts and answers, then the daily-quest info.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;
using Protocol;

namespace SharedTypes
{
    public class ChatDataDescription : IDataStruct
    {
        public uint actorUid;

        public uint questUid;

        public int questState;
        
        public string header;
        public string voice;

        /// <summary>
        /// Starts as an empty list, so answers can be added without a null check.
        /// </summary>
        public List<ChatAnswerDataDescription> answers = new List<ChatAnswerDataDescription>();

        public string close;
        
        //ежедневный разговор относительно ежедневок
        public bool showDailyQuestsRestartInfo;
        //время до конца дня
        public uint seconsToEndDay;

        public ChatDataDescription()
        {
        }
        
        public void serialize(ISaver saver)
        {
            saver.Add(ref actorUid);
            saver.Add(ref questUid);
            saver.Add(ref questState);

            saver.Add(ref header);
            saver.Add(ref voice);
            saver.Add(ref answers);
            saver.Add(ref close);
            
            saver.Add(ref showDailyQuestsRestartInfo);
            saver.Add(ref seconsToEndDay);
        }

        public override string ToString()
        {
            // Shows only the answer count, or "null" when the list is missing, rather than listing
            // each answer.
            string asnwers = (null == answers) ? "null" : answers.Count.ToString();
            return String.Format("actorUid={0} questUid={1} questState={2} header={3} voice={4} close={5} showDailyQuestsRestartInfo={6} seconsToEndDay={7} answers:{8}", actorUid, questUid, questState, header, voice, close, showDailyQuestsRestartInfo, seconsToEndDay, asnwers);
        }
    }
}
