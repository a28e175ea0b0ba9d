using System;
using System.Collections.Generic;

namespace Gui
{
    /// <summary>One tutorial part: its steps, the part that follows it, its parameters and whether it is turned off.</summary>
    public class TutorialDescription
    {
        public TutorialPart Part { get; private set; }
        public TutorialPart NextPart { get; private set; }
        /// <summary>param0, param1 of the tutorial element.</summary>
        public List<string> Params { get; private set; }
        /// <summary>The part is turned off with the whole tutorial (it is not "independent").</summary>
        public bool CheckGlobalDisable { get; private set; }
        /// <summary>The part is done or turned off: the hero's custom flag of the part (LogicSession.get/setTutorialDisabled).</summary>
        public bool Disabled
        {
            get
            {
                Logic.LogicSession session = GameCore.getSession();
                return session != null && session.getTutorialDisabled(Part);
            }
            set
            {
                Logic.LogicSession session = GameCore.getSession();
                if (session != null)
                {
                    session.setTutorialDisabled(Part, value);
                }
            }
        }
        public List<TutorialData> TutorialDataList { get; private set; }

        public TutorialDescription(TutorialPart part, TutorialPart nextPart, List<string> theParams, bool checkGlobalDisable)
        {
            Part = part;
            NextPart = nextPart;
            Params = theParams ?? new List<string>();
            CheckGlobalDisable = checkGlobalDisable;
            TutorialDataList = new List<TutorialData>();
        }
    }
}
