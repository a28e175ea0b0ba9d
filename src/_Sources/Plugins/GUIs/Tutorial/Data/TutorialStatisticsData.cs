/*
 * Splits a comma-separated description into an event name and up to three trimmed subtypes.
 */
using System;
using System.Collections.Generic;

namespace Gui
{
    /// <summary>
    /// A statistics event a tutorial step sends: written "event,subtype1,subtype2,subtype3"
    /// (e.g. "c4.FullScreenModeOff,TutorialNew,FirstFight").
    /// </summary>
    public class TutorialStatisticsData
    {
        public string EventName { get; private set; }
        public string Subtype1 { get; private set; }
        public string Subtype2 { get; private set; }
        public string Subtype3 { get; private set; }

        public TutorialStatisticsData(string theDescription)
        {
            // Null becomes empty and Split always returns at least one element, so EventName is
            // never null. For example, "Start, Intro" gives "Start" and "Intro", with Subtype2 and
            // Subtype3 null. Anything after a fourth part is ignored.
            string[] parts = (theDescription ?? string.Empty).Split(',');
            EventName = parts.Length > 0 ? parts[0].Trim() : string.Empty;
            Subtype1 = parts.Length > 1 ? parts[1].Trim() : null;
            Subtype2 = parts.Length > 2 ? parts[2].Trim() : null;
            Subtype3 = parts.Length > 3 ? parts[3].Trim() : null;
        }
    }
}
