using System;
using System.Collections.Generic;

namespace Gui
{
    /// <summary>
    /// A statistics event the tutorial sends when the named dialog is shown (and, when given, with that
    /// subtype and closed with that button).
    /// </summary>
    public class TutorialDialogStatistics
    {
        public string dialogName = string.Empty;
        public string dialogSubtype = string.Empty;
        public string buttonName = string.Empty;
        public TutorialStatisticsData statisticsData;
    }
}
