using System;
using System.Collections.Generic;
using Common;

namespace Gui
{
    /// <summary>
    /// One step of a tutorial (a "tooltip" element of the tutorials file, read by TutorialManager through
    /// XmlAttributes): what it shows (Type), when it goes on (Condition), the form/widget it points at, its
    /// texts, the battle round/step/cell it belongs to, and the statistics event it sends.
    /// </summary>
    public class TutorialData : IAttributes
    {
        public enum TutorialType
        {
            MessageBox,
            ToolTip,
            ArenaToolTip,
            MapDescription,
            Heal,
            PrincessBox,
            CameraAnimation,
            PrincessAnimation,
            NewUnitAnimation,
            PauseIfNotExist,
            LogicAnchor,
            Pause,
            Arrow,
            Block,
        }

        /// <summary>What ends the step.</summary>
        public enum TutorialCondition
        {
            None,
            Heal,
            Setings,
            Attack,
            NonActive,
            WorldVisible,
            Spell,
            FullScreen,
        }

        [BindAttribute("type")]
        public TutorialType Type = TutorialType.MessageBox;

        [BindAttribute("condition")]
        public TutorialCondition Condition = TutorialCondition.None;

        /// <summary>Form (or scene object) the step points at.</summary>
        [BindAttribute("form")]
        public string Form = string.Empty;

        [BindAttribute("widget")]
        public string Widget = string.Empty;

        [BindAttribute("subwidget")]
        public string SubWidget = string.Empty;

        /// <summary>Text id of the title.</summary>
        [BindAttribute("title")]
        public string Title = string.Empty;

        /// <summary>Text id of the text.</summary>
        [BindAttribute("text")]
        public string Text = string.Empty;

        /// <summary>Text id of the button of a message box.</summary>
        [BindAttribute("button")]
        public string Button = string.Empty;

        /// <summary>The click that ends the step ("drag" for a drag), or a dialog state for a LogicAnchor.</summary>
        [BindAttribute("mouseclick")]
        public string MouseClick = string.Empty;

        [BindAttribute("halign")]
        public Graphics.HorzAlign HorzAlign = Graphics.HorzAlign.center;

        [BindAttribute("valign")]
        public Graphics.VertAlign VertAlign = Graphics.VertAlign.center;

        /// <summary>Battle round of the step, -1 for any.</summary>
        [BindAttribute("round")]
        public int Round = -1;

        /// <summary>Step within the round (or quest id of a LogicAnchor), -1 for any.</summary>
        [BindAttribute("step")]
        public int Step = -1;

        /// <summary>Creature shortcut whose turn the step belongs to (empty for any).</summary>
        [BindAttribute("turn_unit")]
        public string Unit = string.Empty;

        /// <summary>The step comes after the creature has moved in its turn.</summary>
        [BindAttribute("after_move")]
        public bool AfterMove;

        /// <summary>Arena cell the player must act on, -1 for any.</summary>
        [BindAttribute("cell")]
        public int PossibleCellID = -1;

        /// <summary>Creature shortcut the step is about.</summary>
        [BindAttribute("unit")]
        public string PossibleUnit = string.Empty;

        /// <summary>Item crafted by a LogicAnchor step, -1 for none.</summary>
        [BindAttribute("crafted_item")]
        public int CraftedItemId = -1;

        /// <summary>The tutorial stops after this step until it is resumed.</summary>
        [BindAttribute("pause")]
        public bool Pause;

        public List<TutorialTableRowData> TutorialTable = new List<TutorialTableRowData>();

        /// <summary>Statistics event to send when the step is done (sent once).</summary>
        public TutorialStatisticsData StatisticsData;

        [BindAttribute("statistics")]
        public string Statistics
        {
            get { return StatisticsData == null ? string.Empty : StatisticsData.EventName; }
            set { StatisticsData = string.IsNullOrEmpty(value) ? null : new TutorialStatisticsData(value); }
        }
    }
}
