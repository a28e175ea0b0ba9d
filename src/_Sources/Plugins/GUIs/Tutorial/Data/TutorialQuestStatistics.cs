using System;
using System.Collections.Generic;

namespace Gui
{
    /// <summary>A statistics event the tutorial sends when the quest reaches the given state in the actor dialog.</summary>
    public class TutorialQuestStatistics
    {
        public uint questID;
        public ActorDialogForm.ChatFormState questState;
        public TutorialStatisticsData statisticsData;
    }
}
