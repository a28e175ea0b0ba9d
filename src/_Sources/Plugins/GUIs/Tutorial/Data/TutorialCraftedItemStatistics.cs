using System;
using System.Collections.Generic;

namespace Gui
{
    /// <summary>A statistics event the tutorial sends when the item is crafted (itemId 0: any item).</summary>
    public class TutorialCraftedItemStatistics
    {
        public uint itemId;
        public TutorialStatisticsData statisticsData;
    }
}
