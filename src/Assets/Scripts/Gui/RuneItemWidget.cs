/*
 * Shows one rune slot of the rune book and relays its clicks and drags to the enclosing
 * RunebookWidget, which is found by walking up the parent chain and then cached. Init finds the
 * rune for this slot by matching each known rune's book position to RuneIndex and looks up the
 * player's stock of it, then refreshes the title, image and count. The owning book drives
 * selection through the IRuneItem interface, and OnUpdateState shows or hides the selection frame.
 * A drag starts only for a rune with a positive count, once the pointer moves more than a quarter
 * of the widget width. Drops are accepted only from attack or castle rune items, and the outcome
 * is reported back to the book.
 */
using System;
using Common;
using DataStructs;
using Geom2d;
using Logic;
using UnityEngine;

namespace Gui
{
    /// <summary>
    /// Виджет руны в книге рун. Является частью виджета типа RunebookWidget.
    /// Передаёт в RunebookWidget события нажатия мышью и перетаскивания.
    /// </summary>
    public class RuneItemWidget : CustomWidget, IDragDropElement, IToolTipOwner, RunebookWidget.IRuneItem
    {
        public const string TypeName = "runeItemWidget";

        /// <summary>
        /// Slot position in the book, bound from the layout; it stays -1 until set and is matched
        /// against each rune's posInBook in Init.
        /// </summary>
        [BindAttribute("runeIndex")]
        private short iRuneIndex = -1;

         [BindAttribute("tooltip_form")]
             protected string _toolTipName = String.Empty;
             
             [BindAttribute("tooltip_delay")]
             protected float _toolTipDelay = 0.5F;

             private ToolTipData _toolTip = new ToolTipData();
             
             ToolTipData IToolTipOwner.ToolTip
             {
                 get { return _toolTip; }
             }

             bool IToolTipOwner.IsMouseOver
             {
                 get { return IsMouseOver; }
             }
             
             /// <summary>
             /// Reads and writes the tooltip data's TextId directly, so the bound text id and the
             /// tooltip share one value.
             /// </summary>
             [BindAttribute("tooltip")]
             protected string _toolTipText
             {
                 get { return _toolTip.TextId; }
                 set { _toolTip.TextId = value; }
             }
             
             public string ToolTipName
             {
                 get { return _toolTipName; }
                 set { _toolTipName = value; }
             }
             
             public float ToolTipDelay
             {
                 get { return _toolTipDelay; }
                 set { _toolTipDelay = value; }
             }

        [BindWidget("titleText")]
        private RichTextWidget _titleText;

        [BindWidget("countText")]
        private RichTextWidget _countText;

        [BindWidget("runeImage")]
        private ImageWidget _runeImage;

        [BindWidget("runeSelection")]
        private Widget _runeSelection;

        public short RuneIndex { get { return iRuneIndex; } }

        //Родительский виджет типа RunebookWidget
        protected RunebookWidget _runebookWidget = null; 

        protected bool bSelected = false;

        /// <summary>
        /// Pointer position at mouse-down; it is the origin for _beginDrag's distance check.
        /// </summary>
        private Vector _aBeginPos;
        public Runes.Rune Rune { get; protected set; }

        public Loot.ItemDesc ItemDesc { get; protected set; }

        public SharedTypes.RunesData.Item InventoryItem { get; protected set; }

        public bool Selected
        {
            set
            {
                // A redraw is requested only when the value actually changes.
                if (bSelected != value)
                {
                    bSelected = value;
                    Invalidate();
                }
            }
            get
            {
                return bSelected;
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public RuneItemWidget()
        {
            if (GetType() == typeof(RuneItemWidget))
                Reset();
        }

        public override void MouseEnter()
        {
            base.MouseEnter();

            // The tooltip is shown only for a slot with a resolved rune, because the context
            // resolver reads ItemDesc.
            if (null != this.ItemDesc)
            {
                ToolTip.ForceShow(this, ToolTipName, ToolTipDelay);
            }
        }

        public override void MouseLeave()
        {
            base.MouseLeave();
            ToolTip.Hide(ToolTipName);
        }
        
        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            _toolTip.Context = _onContextParam;
        }
        
         /// <summary>
         /// Fills tooltip placeholders: title and content wrap the item's name and description in
         /// brackets, and any other key goes to ItemTooltipHelper with this slot's item and rune.
         /// </summary>
         void _onContextParam(string key, ref string value, ref bool result)
         {
             switch (key)
             {
                 case "title":
                 {
                     value = string.Format ("[{0}]", this.ItemDesc.name);;
                     result = true;
                 }
                 break;
                 case "content":
                 {
                     value = string.Format ("[{0}]", this.ItemDesc.textDescription);;
                     result = true;
                 }
                 break;
                 default:
                     Common.ItemTooltipHelper.OnContextParam(this.ItemDesc,null, null, this.Rune, key, ref value, ref result);
                 break;
             }
         }
        
        /// <summary>
        /// Функция-событие нажатия мышкой на виджет.
        /// </summary>
        public override void MouseButtonDown(KeyCode theKey, Vector thePos)
        {
            base.MouseButtonDown(theKey, thePos);
            // A click on a slot with no resolved rune is not reported to the book.
            _aBeginPos = thePos;

            if (runebookWidget != null && ItemDesc != null)
            {
                runebookWidget.onItemClick(this, 1);
            }
        }

        /// <summary>
        /// Функция-событие перемещения мыши с удержанием клавиши динамической мыши.
        /// </summary>
        public override void MouseDrag(Vector thePos)
        {
            base.MouseDrag(thePos);

            // Tries to start a drag only while none is active, so every drag event runs _beginDrag
            // again until one starts.
            if (!DragManager.Singleton.IsDrag)
                _beginDrag(thePos);
        }

        protected void _beginDrag(Vector thePos)
        {
            if (runebookWidget == null || ItemDesc == null)
                return;

            if (runebookWidget != null)
            {
                // Selects this slot in the book before any drag starts, so a drag also acts as a
                // click.
                runebookWidget.onItemClick(this, 1);
            }

            if (hasItems)
            {
                // Width >> 2 is a quarter of the width, so a 64-wide slot needs more than 16 units
                // of movement. The drag image id is the icon path under textures/ with .png
                // removed.
                if ((_aBeginPos - thePos).Magnitude() > Width >> 2)
                {
                    DragManager.Singleton.Start(this, this, "textures/"+ItemDesc.icon.Replace(".png", String.Empty), false);
                }
            }
        }

        /// <summary>
        /// Срабатывает после правильного отпускания мыши при перетаскивании.
        /// </summary>
        void IDragDropElement.OnDragDrop(object theData)
        {
            // Drag data that is not an IRuneItem reaches the book as null; true marks a completed
            // drop.
            runebookWidget.onDragResult(theData as RunebookWidget.IRuneItem, this, true);
        }

        /// <summary>
        /// Срабатывает после неправильного отпускания мыши при перетаскивании.
        /// </summary>
        void IDragDropElement.OnDragCancel(object theData)
        {
            // false tells the book that the drag ended without a valid drop.
            runebookWidget.onDragResult(theData as RunebookWidget.IRuneItem, this, false);
        }

        protected void onSelectionChanged(RunebookWidget.IRuneItem selection)
        {
            // This slot becomes selected only when it is the selection object itself.
            Selected = ( this == selection );
        }

        public void Init()
        {
            // Without a session, player data or inventory, the call returns before clearing
            // anything, so the slot keeps whatever it showed before.
            if (GameCore.getSession() == null
                || GameCore.getSession().playerData == null
                || GameCore.getSession().playerData.inventoryHelper == null
                || GameCore.getSession().playerData.inventoryHelper.inventory == null)
                    return;

            InventoryItem = null;
            ItemDesc = null;
            Rune = null;
            // The first description whose rune sits at RuneIndex wins. Its dictionary key is the
            // id searched for in the current rune store; if no store entry matches, InventoryItem
            // stays null and the count shows 0.
            foreach (var loot in RunebookManager.instance.RuneDescriptions)
            {
                uint id = loot.Value.value;
                var rune = Runes.RuneManager.instance.getRuneInstance(id);
                if (rune.posInBook == RuneIndex)
                {
                    SharedTypes.RunesData.Item tmp = null;
                    foreach (var invbItem in RunebookManager.instance.currentRunesStore)
                    {
                        if (invbItem.id == loot.Key)
                        {
                            tmp = invbItem;
                            break;
                        }
                    }
                    
                    InventoryItem = tmp;

                    ItemDesc = loot.Value;
                    Rune = rune;
                    break;
                }
            }
            _updateWidgets();
        }

        protected void _updateWidgets()
        {
            // An unresolved slot hides its title and count and shows the unknown-rune image.
            if (ItemDesc == null)
            {
                _titleText.Format(String.Empty);
                _runeImage.ImageId = String.Empty;
                _countText.Visible = false;
                _titleText.Visible = false;

                _runeImage.ImageId = "textures/runes/unknown_rune";
            }
            else
            {
                _titleText.Format(ItemDesc.name);

                var runeImageName = Rune.runeBookImageName;
                // The image id is the rune-book image name under textures/ without its extension.
                // The name must contain a dot, because a LastIndexOf result of -1 makes Substring
                // throw.
                _runeImage.ImageId = "textures/" + runeImageName.Substring(0, runeImageName.LastIndexOf("."));
            }

            // The count text is always set; it is 0 when there is no stock entry or its count is
            // not positive.
            int count = 0;
            if (InventoryItem != null && InventoryItem.count > 0)
            {
                count = InventoryItem.count;
            }
            _countText.Format(count.ToString());            
        }

        public override void OnUpdateState()
        {
            base.OnUpdateState();
            
            _runeSelection.Visible = Selected;
        }

        private bool hasItems
        {
            get
            {
                if (InventoryItem != null && InventoryItem.count > 0 )
                    return true;
                
                return false;
            }
        }

        bool IDragDropElement.AllowDrop
        {
            set { }
            get
            {
                // Accepts a drop only while the dragged data is an attack or castle rune item; the
                // setter ignores writes.
                var dragItemWidget = DragManager.Singleton.DragData as RunebookWidget.IRuneItem;
                if (dragItemWidget != null)
                {
                    if (dragItemWidget.RuneType == RunebookWidget.RuneTypes.RT_ATTACK || dragItemWidget.RuneType == RunebookWidget.RuneTypes.RT_CASTLE)
                        return true;

                }
                return false;
            }
        }

        /// <summary>
        /// Book slots always report RT_BOOK.
        /// </summary>
        RunebookWidget.RuneTypes RunebookWidget.IRuneItem.RuneType { get { return RunebookWidget.RuneTypes.RT_BOOK; } }

        short RunebookWidget.IRuneItem.RuneIndex { get { return RuneIndex; } }

        void RunebookWidget.IRuneItem.onSelectionChanged(RunebookWidget.IRuneItem selection)
        {
            onSelectionChanged(selection);
        }

        protected RunebookWidget runebookWidget
        {
            get
            {
                // The search starts at this widget itself and stops at the first RunebookWidget.
                // The result is cached; if none is found, every access searches again and throws.
                if (_runebookWidget == null)
                {
                    for (var parent = (Widget) this; parent != null; parent = parent.Parent)
                    {
                        if (parent is RunebookWidget)
                        {
                            _runebookWidget = parent as RunebookWidget;
                            break;
                        }
                    }
                }
                if (_runebookWidget == null)
                    throw new Exception("parent not found!!!");
                return _runebookWidget;
            }
        }

        bool RunebookWidget.IRuneItem.hasItems
        {
            get { return hasItems; }
        }
    }
}
