/*
 * Shows one rune slot of the current runes panel as an icon with a count, lock image, selection
 * frame and blink. Init reads RunebookManager's current panel, picks the attack or castle list by
 * RuneType, and resolves the slot's item, its description and its rune instance before
 * _updateWidgets draws them. Clicks, drops and cancelled drags go to the nearest RunebookWidget
 * ancestor. That widget pushes selection back through onSelectionChanged, which toggles the
 * highlight and the blink. A drag starts only when the slot holds items and the pointer has moved
 * more than a quarter of the slot's width from where the button went down.
 */
using System;
using Common.Logger;
using Loot;
using SharedTypes;
using Runes;
using UnityEngine;

namespace Gui
{
	public class QuickRuneItemWidget : CustomWidget, IDragDropElement, IToolTipOwner, RunebookWidget.IRuneItem
	{
		public const string TypeName = "quickRuneItemWidget";

        [BindAttribute("tooltip_form")]
        protected string _toolTipName = string.Empty;

        [BindAttribute("tooltip_delay")]
        protected float _toolTipDelay = 0.5f;

		/// <summary>
		/// Position inside the chosen panel list; Init indexes the list with it, so it must be a
		/// valid index for that list.
		/// </summary>
		[BindAttribute("runeIndex")]
		private short iRuneIndex = -1;
		
		[BindAttribute("runeType")]
		private RunebookWidget.RuneTypes _runeType = RunebookWidget.RuneTypes.RT_ATTACK;

        [BindWidget("background")]
        private readonly ImageWidget _background = null;

        [BindWidget("lockImage")]
        private readonly ImageWidget _lockImage = null;

        [BindWidget("countText")]
        private readonly RichTextWidget _countText = null;

        [BindWidget("slotBlink")]
        private readonly AnimationWidget _slotBlink = null;

        [BindWidget("runeSelection")]
        private readonly Widget _runeSelection = null;

        protected RunebookWidget _runebookWidget = null;

        protected bool bSelected = false;

        private Geom2d.Vector _aBeginPos;

        private ToolTipData _toolTip = new ToolTipData();

		private static Logger _Log = Logger.get(typeof(QuickRuneItemWidget));

        #region IDragDropElement Members

        bool IDragDropElement.AllowDrop
        {
            get
            {
                // Only attack-type rune items can be dropped here; the setter ignores any
                // assignment.
                RunebookWidget.IRuneItem rune = DragManager.Singleton.DragData as RunebookWidget.IRuneItem;
                return rune != null && rune.RuneType == RunebookWidget.RuneTypes.RT_ATTACK;
            }
            set { }
        }

        void IDragDropElement.OnDragDrop(object theData)
        {
            // Data that is not an IRuneItem reaches onDragResult as null.
            runebookWidget.onDragResult(theData as RunebookWidget.IRuneItem, this, true);
        }

        void IDragDropElement.OnDragCancel(object theData)
        {
            runebookWidget.onDragResult(theData as RunebookWidget.IRuneItem, this, false);
        }

        #endregion

        #region IRuneItem Members

        RunebookWidget.RuneTypes RunebookWidget.IRuneItem.RuneType
        {
            get{ return RuneType; }
        }

        short	 RunebookWidget.IRuneItem.RuneIndex
        {
            get{ return RuneIndex; }
        }

        void RunebookWidget.IRuneItem.onSelectionChanged(RunebookWidget.IRuneItem selection)
        {
            onSelectionChanged(selection);
        }

        bool RunebookWidget.IRuneItem.hasItems
        {
        	get{ return hasItems; }
        }

        #endregion

        #region IToolTipOwner Members

        ToolTipData IToolTipOwner.ToolTip { get { return _toolTip;} }
        /// <summary>
        /// A slot with no item description reports the mouse as outside, so an empty slot shows no
        /// tooltip.
        /// </summary>
        bool IToolTipOwner.IsMouseOver { get { return ItemDesc == null ? false : IsMouseOver; } }
		
		public QuickRuneItemWidget(string theAlias) : base(theAlias)
		{
			if (GetType() == typeof(QuickRuneItemWidget))
				Reset();
		}
        #endregion

        [BindAttribute("tooltip")]
        protected string _toolTipText { 
            get { return _toolTip.TextId; } 
            set { _toolTip.TextId = value; }    
        }
        public string ToolTipName {
            get { return _toolTipName; }
            set { _toolTipName = value; }
            }
        public float ToolTipDelay {
            get{ return _toolTipDelay; }
            set{ _toolTipDelay = value; }
            }


		public short RuneIndex { get { return iRuneIndex; } }
		public RunebookWidget.RuneTypes RuneType { get { return _runeType; } }

        protected RunebookWidget runebookWidget
        {
            get
            {
                // Walks up from this widget and caches the first RunebookWidget it finds. If none
                // is found, the field stays null and the walk repeats on the next access.
                if (_runebookWidget == null)
                    for (Widget widget = this; widget != null; widget = widget.Parent)
                        if (widget is RunebookWidget)
                        {
                            _runebookWidget = widget as RunebookWidget;
                            break;
                        }

                return _runebookWidget;
            }
        }
        public Loot.ItemDesc ItemDesc { get; protected set; }
        public Runes.Rune Rune { get; protected set; }
        public SharedTypes.RunesData.Item RuneItem { get; protected set; }

        public bool Selected
        {
        	get { return bSelected; } 
        	set
        	{ 
        		// Redraws only on a real change.
        		if (bSelected != value)
        		{
	                bSelected = value;
	                Invalidate();
	            }
	        }
        }

        protected bool canDrag { get { return runebookWidget != null; } }

        public override string GetTypeName() { return TypeName; }

        public override void MouseEnter()
        {
            base.MouseEnter();
            ToolTip.ForceShow(this, ToolTipName, ToolTipDelay);
        }

        public override void MouseLeave()
        {
            base.MouseLeave();
            ToolTip.Hide(ToolTipName);
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // Tooltip keys are resolved through CreateOuterContext once the slot is attached.
            _toolTip.Context = CreateOuterContext;
        }


        public override void MouseButtonClick(UnityEngine.KeyCode theKey, Geom2d.Vector thePos, int theClickCount)
        {
            base.MouseButtonClick(theKey, thePos, theClickCount);
            if (runebookWidget != null) runebookWidget.onItemClick(this, theClickCount);
        }

        public override void MouseButtonDown(UnityEngine.KeyCode theKey, Geom2d.Vector thePos)
        {
            base.MouseButtonDown(theKey, thePos);
            // Saves the press point that _beginDrag measures drag distance from.
            _aBeginPos = thePos;
        }

        public override void MouseDrag(Geom2d.Vector thePos)
        {
            base.MouseDrag(thePos);
            if (canDrag)
            {
                // Starts at most one drag at a time, and only inside a runebook.
                if (!DragManager.Singleton.IsDrag) _beginDrag(thePos);
            }
        }

        protected void _beginDrag(Geom2d.Vector thePos)
        {
            if (hasItems)
            {
                // Width >> 2 is a quarter of the width. A 64-wide slot needs a move of more than
                // 16 from the press point before the drag begins, using the icon path without its
                // .png suffix.
                if ((_aBeginPos - thePos).Magnitude() > (int)(Width >> 2))
                {
                    DragManager.Singleton.Start(this, this, "textures/" + ItemDesc.icon.Replace(".png", string.Empty), false);
                }
            }
        }

        protected void onSelectionChanged(RunebookWidget.IRuneItem selection)
        {
            // Highlights only the slot that is the new selection.
            Selected = this == selection;

            // The blink is hidden when nothing is selected, when the selection is empty, or when
            // it is not an attack rune. It is shown on every unlocked slot once a stocked attack
            // rune is selected. A locked slot keeps its current blink state.
            if (selection == null || !selection.hasItems || selection.RuneType != RunebookWidget.RuneTypes.RT_ATTACK)
            {
                _slotBlink.Visible = false;
                _slotBlink.IsPlay = false;
            }
            else if (selection.hasItems && RuneType != RunebookWidget.RuneTypes.RT_LOCKED)
            {
                _slotBlink.Visible = true;
                _slotBlink.IsPlay = true;
            }
        }

        public void Init()
        {
            System.Collections.Generic.List<RunesData.Item> runes = null;

            RunesData.Panels panel = RunebookManager.instance.currentRunesPanel;

            // Without a panel the slot keeps whatever it showed before.
            if (panel == null)
            {
                return;
            }

            switch (RuneType)
            {
                // A locked slot shows the lock and redraws with its current item fields, because
                // they are not cleared on this path.
                case RunebookWidget.RuneTypes.RT_LOCKED:
                    {
                        _lockImage.Visible = true;

                        _updateWidgets();
                    }
                    return;
                case RunebookWidget.RuneTypes.RT_ATTACK:
                    runes = panel.attackPanel;
                    break;
                case RunebookWidget.RuneTypes.RT_CASTLE:
                    runes = panel.castlePanel;
                    break;
                default:
                    {
                        _Log.Error("value not valid");
                        return;
                    }
            }

            // Clears earlier results so a slot that is now empty draws nothing.
            RuneItem = null;
            ItemDesc = null;
            Rune = null;

            RunesData.Item item = runes[RuneIndex];

            RuneItem = item;

            // An id of uint.MaxValue marks an empty slot, so no description is looked up. A
            // missing description also leaves Rune null.
            if (item.id != uint.MaxValue)
            {
                var itemDesc = RunebookManager.instance.getRuneDescription(item.id);
                ItemDesc = itemDesc;

                if (itemDesc != null)
                {
                    Rune = RuneManager.instance.getRuneInstance(itemDesc.value);
                }
            }

            _updateWidgets();
        }

        protected void _updateWidgets()
        {
            // The icon path is "textures/" plus the icon name without ".png", and the count text
            // comes from RuneItem.
            if (ItemDesc != null)
            {
                _background.ImageId = "textures/" + ItemDesc.icon.Replace(".png", string.Empty);
                _background.Visible = true;
                _countText.Format(RuneItem.count.ToString());
            }
            else
            {
                _background.ImageId = string.Empty;
                _background.Visible = false;
                _countText.Format(string.Empty);
            }
        }

        public override void OnUpdateState()
        {
            base.OnUpdateState();
            if (_runeSelection != null)
                _runeSelection.Visible = Selected;
        }

        /// <summary>
        /// True only for a resolved item with a count above zero. Dragging and the selection blink
        /// depend on it.
        /// </summary>
        private bool hasItems
        {
            get
            {
                if (RuneItem != null && RuneItem.count > 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Answers nothing for an empty slot. Title and content are wrapped in brackets, and any
        /// other key goes to the shared item tooltip helper together with the rune.
        /// </summary>
        private void CreateOuterContext(string key, ref string value, ref bool result)
        {
            if (ItemDesc == null) return;
            switch (key)
            {
                case "title":
                    value = string.Format("[{0}]", ItemDesc.name);
                    result = true;
                    break;
                case "content":
                    value = string.Format("[{0}]", ItemDesc.textDescription);
                    result = true;
                    break;
                default:
                    Common.ItemTooltipHelper.OnContextParam(ItemDesc, null, null, Rune, key, ref value, ref result);
                    break;
            }
        }
    }
}
