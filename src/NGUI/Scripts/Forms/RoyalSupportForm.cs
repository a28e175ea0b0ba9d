/*
 * Shows up to three army units from a ShowRoyalSupportTask's store list, each in a UnitInfoWidget
 * slot with a name text beside it. OnBindWidget fills the two three-element arrays while child
 * widgets are bound. It reads the index from the number in names such as "itemSlot0" or
 * "itemName2". run must therefore come after binding, or the slots are still null. The only
 * handled button closes the form by type name.
 */
using SharedTypes;
using Common;
using Storage;
using Logic;

namespace Gui
{
    public sealed class RoyalSupportForm : Form
    {
        public const string TypeName = "RoyalSupportForm";
        
        private const string ITEM_SLOT_WIDGET_PREFIX = "itemSlot";
        private const string ITEM_NAME_WIDGET_PREFIX = "itemName";
        
        [BindWidget("royalSupportFormCloseBtn2")]
        private ButtonExWidget _royalSupportFormCloseBtn2;
        
        /// <summary>
        /// Filled by OnBindWidget, index 0 to 2 from each widget name's numeric suffix.
        /// </summary>
        private UnitInfoWidget[] _unitInfoWidgets = new UnitInfoWidget[3];
        private RichTextWidget[] _unitNameWidgets = new RichTextWidget[3];

        public RoyalSupportForm()
        {
            // Unlike the other forms here, Reset runs without checking the exact type.
            this.Reset();
        }
        
        public static RoyalSupportForm show()
        {
            RoyalSupportForm result = Manager.Singleton.ActivateForm(TypeName, true) as RoyalSupportForm; 
            return result;
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(this.GetTypeName());
        }
        
        internal void run(ShowRoyalSupportTask task)
        {
            int storeIndex = 0;        
            foreach (ArmyStoreDescription desc in task.data.armyStore)
            {
                // Only as many entries as there are slots are shown. Any further store entries are
                // ignored.
                if (storeIndex >= this._unitInfoWidgets.GetLength(0))
                {
                    break;
                }
                this._unitInfoWidgets[storeIndex].initStoreItem(desc.creature_id, (int)desc.count, true, true, true);
                // Example: creature_id 12 gives the text id "army_unit_12_name".
                string groupName = "army_unit_" + desc.creature_id.ToString() + "_name";
                this._unitNameWidgets[storeIndex].Format(groupName);
                this._unitNameWidgets[storeIndex].Visible = true;
                storeIndex++;
            }
        }
        
        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);
            if (theChild.Name.StartsWith(RoyalSupportForm.ITEM_SLOT_WIDGET_PREFIX))
            {
                // Example: "itemSlot2" yields "2" and index 2. A non-numeric suffix makes
                // int.Parse throw. An index of 3 or more throws IndexOutOfRangeException. A widget
                // of another type is stored as null.
                string widget_intString = theChild.Name.Substring(RoyalSupportForm.ITEM_SLOT_WIDGET_PREFIX.Length);
                int widget_int = int.Parse(widget_intString);
                this._unitInfoWidgets[widget_int] = (theChild as UnitInfoWidget);
            }
            // This is a separate check rather than an else, but the two prefixes differ, so at
            // most one matches a name.
            if (theChild.Name.StartsWith(RoyalSupportForm.ITEM_NAME_WIDGET_PREFIX))
            {
                string widget_intString2 = theChild.Name.Substring(RoyalSupportForm.ITEM_NAME_WIDGET_PREFIX.Length);
                int widget_int2 = int.Parse(widget_intString2);
                this._unitNameWidgets[widget_int2] = (theChild as RichTextWidget);
            }
        }
        
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            switch (theEvent)
            {
                case ButtonEvent.Click:
                    if (theButton == this._royalSupportFormCloseBtn2)
                    {
                        this.close();
                    }
                    break;
            }
        }
        
        public override string GetTypeName()
        {
            return RoyalSupportForm.TypeName;
        }
    }
}
