using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Event data: the text events (and craft events) running now for the hero.</summary>
    public class TextEventInfoSimpleList : IDataStruct
    {
        public List<TextEventInfoSimple> events = new List<TextEventInfoSimple>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref events);
        }
    }
}
