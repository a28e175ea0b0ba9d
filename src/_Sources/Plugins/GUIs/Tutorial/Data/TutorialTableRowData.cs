using System;
using System.Collections.Generic;
using Common;

namespace Gui
{
    /// <summary>A row of the table a tutorial step shows (a "row" element: a name and a value).</summary>
    public class TutorialTableRowData : IAttributes
    {
        [BindAttribute("name")]
        public string Name = string.Empty;

        [BindAttribute("value")]
        public string Value = string.Empty;

        [BindAttribute("image")]
        public string Image = string.Empty;
    }
}
