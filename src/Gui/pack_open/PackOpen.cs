/*
 * Shows the contents of an opened item pack in a popup. Show chooses the small or big layout from
 * the number of contents and activates the matching form through the GUI manager. It keeps that
 * form in a static field, sets the title and places one PackItemWidget for each known item in a
 * two-column grid. The close and apply buttons both call Close, after which OnDeactivate clears
 * the static field and runs the stored callback once.
 */
using Loot;
using SharedTypes;

namespace Gui
{
    public class PackOpen : Form
    {
        #region constants
        public new const string TypeName = "PackOpen";
        #endregion constants

        /// <summary>
        /// Mode values are indices into _forms, so Small is 0 and Big is 1, and their order must
        /// match that array. Unknown has no entry.
        /// </summary>
        public enum Mode
        {
            Small,
            Big,
            
            Unknown
        }
        static string[] _forms = new string[]
        {
            "PackOpen",
            "PackOpenBig",
        };

        public override string GetTypeName()
        {
            return GetTypeName(_mode);
        }

        /// <summary>
        /// Unknown returns an empty string instead of indexing past the array. Big, for example,
        /// casts to 1 and gives the second name.
        /// </summary>
        public static string GetTypeName(Mode mode)
        {
            if(mode == Mode.Unknown)
                return string.Empty;
            return _forms[(int)mode];
        }
        
        public static bool isSupportedForm(string formName)
        {
            for(int i = 0; i < _forms.Length; ++i)
                if(_forms[i] == formName)
                    return true;
            return false;
        }

        /// <summary>
        /// This stays Unknown unless the name constructor found a match or Copy took a mode from
        /// another PackOpen. While it is Unknown, GetTypeName returns an empty string.
        /// </summary>
        Mode _mode = Mode.Unknown;    

        #region xml code
        /// <summary>
        /// This is the single shown instance. Show sets it, OnDeactivate clears it, and Close and
        /// Active read it.
        /// </summary>
        static PackOpen mForm = null;

        [BindWidget("items")]
        protected Widget mItems;

        [BindWidget("title")]
        protected RichTextWidget mTitleWidget;

        [BindWidget("btnApply")]
        protected ButtonWidget mBtnApply;

        [BindWidget("globalCloseBtn")]
        protected ButtonWidget mBtnClose;
        #endregion xml code

        public PackOpen()
        {
            if(GetType() == typeof(PackOpen))
                Reset();
        }

        public PackOpen(string formName)
        {
            if(GetType() == typeof(PackOpen))
                Reset();
            for(int i = 0; i < _forms.Length; ++i)
                if(_forms[i] == formName)
                {
                    _mode = (Mode)i;
                    break;
                }
        }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            
            PackOpen aSearchForm = theWidget as PackOpen;
            if (aSearchForm != null)
            {
                _mode = aSearchForm._mode;
            }
            
            return this;
        }

        public override void Reset()
        {
            mTitleWidget = null;
            
            base.Reset();
        }
        public override Widget Clone()
        {
            return (new PackOpen()).Copy(this);
        }

        public static bool Active()
        {
            return mForm != null && mForm.Visible;
        }

        private static void _Clear()
        {
            mForm = null;
        }

        /// <summary>
        /// The static reference is cleared before the callback runs, so Active is already false
        /// inside the callback. The callback is set to null after its call, so it runs only once.
        /// </summary>
        public override void OnDeactivate()
        {
            base.OnDeactivate();
            _Clear();
            if(onCloseCallback != null)
            {
                onCloseCallback();
                onCloseCallback = null;
            }
        }

        /// <summary>
        /// Both buttons close the form, and the base class still receives every event.
        /// </summary>
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            if (theEvent == ButtonEvent.Click)
            {
                if (theButton == mBtnClose ||
                    theButton == mBtnApply)
                {
                    Close();
                }
            }
            
            base.OnButtonEvent(theButton, theEvent, theParam);
        }

        public delegate void OnClose();

        public OnClose onCloseCallback = null;

        public static PackOpen Show(ItemDesc itemDesc, PackOpen.OnClose callback)
        {
            // More than four contents select the big layout. Five contents give Big and four give
            // Small.
            Mode mode = itemDesc.itemContents.Count > 4 ? PackOpen.Mode.Big : PackOpen.Mode.Small;
            mForm = Gui.Manager.Singleton.ActivateForm(GetTypeName(mode), true) as PackOpen;
            if(mForm == null)
                return mForm;

            if (mForm.mTitleWidget != null)
                mForm.mTitleWidget.Format(Common.TextManager.Singleton.GetText(itemDesc.name));
            
            var session = GameCore.getSession();
            if (mForm.mItems != null && session != null)
            {
                // contentCount counts all contents, but i advances only for items the session has
                // defaults for. Row counts and the centering of the last item therefore follow the
                // full list.
                int contentCount = itemDesc.itemContents.Count;
                int i = 0;
                foreach (var content in itemDesc.itemContents)
                {
                    var itemDefaults = session.itemsCollection.getItemDefaults(content.uid);
                    if (itemDefaults != null)
                    {
                        var item = new PackItemWidget();
                        int col = 0;
                        // A lone last item in an odd count is centered. With three items, i = 2 is
                        // even and last, so col is half an item width.
                        if(i % 2 == 0 && i == contentCount - 1)
                        {
                            col = item.Width >> 1;
                        }
                        else
                        {
                            col = item.Width * (i % 2);
                        }
                        int rows = (contentCount + 1) >> 1;
                        int rowInd = i>>1;
                        // Spare height is split into rows + 1 equal gaps. For example, with height
                        // 300, item height 100 and three items, the spare height is 100. The first
                        // row starts at 100*1/3 = 33 and the second at 100*2/3 + 100 = 166.
                        int offsetFromTop = (mForm.mItems.Height - item.Height*rows)*(rowInd + 1)/(rows + 1);
                        int row = offsetFromTop + item.Height * rowInd;
                        item.Position = new Geom2d.Vector(col, row);
                        mForm.mItems.AddChild(item);
                        item.SetItem(itemDefaults, content.count);
                        ++i;
                    }
                }
            }

            mForm.UpdateState();
            mForm.onCloseCallback = callback;
            Gui.Manager.Singleton.InvalidateLayout();
            return mForm;
        }

        internal static void Close()
        {
            Gui.Manager.Singleton.DeactivateForm(mForm);
        }
    }
}
