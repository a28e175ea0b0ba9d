/*
 * Carries one actor's logic state through the ISaver binary stream. serialize passes the actor
 * uid, the embrioName string and the two enum values by ref in a fixed order, and that order is
 * the wire layout on both sides.
 */
using Network.Core.BinSaver;
using Protocol;

namespace SharedTypes
{
    public class ActorLogicState : IDataStruct
    {
        public uint                     actorUid;
        public string embrioName = null;

        /// <summary>
        /// The enums are kept in int backing fields because a property can't be passed by ref to
        /// saver.Add. The public properties only cast to and from these ints.
        /// </summary>
        private int _state;
        public eSpecificLogicState state
        {
            get
            {
                return (eSpecificLogicState)_state;
            }
            set
            {
                _state = (int)value;
            }
        }
        
        private int _operateImportantQuest;
        public eImportantQuestState operateImportantQuest
        {
            get
            {
                return (eImportantQuestState)_operateImportantQuest;
            }
            set
            {
                _operateImportantQuest = (int)value;
            }
        }

        public ActorLogicState()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref actorUid);
            saver.Add(ref embrioName);
            saver.Add(ref _state);
            saver.Add(ref _operateImportantQuest);
        }
    }
}
