/*
 * Generic purchase dialog that wires child widgets by naming convention. Each scrollN slider and
 * editN field mirrors its value into textN labels, and the close, ok and cancel buttons deactivate
 * the form named by the button's parent. The max button moves scroll0 to its end.
 */
#region

using System;

#endregion

namespace Gui
{
    public class BuyForm : MoveForm
    {
        public const string TypeName = "BuyForm";

        public BuyForm()
        {
            // Only reset when the derived type is actually BuyForm,
            // not one of it's derived types
            if (GetType() == typeof(BuyForm))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Copies only base state, since the form keeps no fields of its own.
        /// </summary>
        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            var form = theWidget as BuyForm;
            if (form != null)
            {
            }

            return this;
        }

        public override Widget Clone()
        {
            return new BuyForm().Copy(this);
        }

        #region System Events

        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);

            // Every edit child is routed to OnEditEvent so its typed text can be mirrored.
            if (theChild is EditWidget)
            {
                var edit = theChild as EditWidget;
                edit.Listener = OnEditEvent;
            }
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            if (theEvent != ButtonEvent.Click)
            {
                return;
            }

            // The form deactivated is the one named by the button's direct parent widget.
            if (theButton.Name == "close_button" || theButton.Name == "ok_button" || theButton.Name == "cancel_button")
            {
                Manager.Singleton.DeactivateForm(theButton.Parent.Name);
            }

            if (theButton.Name == "max_button")
            {
                var scroll = FindWidget("scroll0") as ScrollBarWidget;
                if (scroll != null)
                {
                    scroll.SetPos(scroll.MaxScrollPos);
                }
            }
        }

        public override void OnScrollEvent(ScrollBarWidget theSlider, ScrollBarEvent theEvent, object theParam)
        {
            base.OnScrollEvent(theSlider, theEvent, theParam);

            if (theSlider.Name.StartsWith("scroll"))
            {
                // The suffix after 'scroll' is the index. For example, scroll0 with MaxScrollPos
                // 10 and ScrollPos 3 sets text0 to 7 (the remainder) and text1 to 3 (the chosen
                // amount). A non-numeric suffix makes Convert.ToInt32 throw.
                int index = Convert.ToInt32(theSlider.Name.Substring(6));

                Widget widget = FindWidget(string.Format("text{0}", index));
                if (widget != null)
                {
                    var text = widget as RichTextWidget;
                    text.Text = string.Format("{0}", theSlider.MaxScrollPos - theSlider.ScrollPos);
                }

                widget = FindWidget(string.Format("text{0}", index + 1));
                if (widget != null)
                {
                    var text = widget as RichTextWidget;
                    text.Text = string.Format("{0}", theSlider.ScrollPos);
                }
            }
        }

        protected bool OnEditEvent(EditWidget theEdit, EditEvent theEvent, object theParam)
        {
            if (theEvent == EditEvent.Changed && theEdit.Name.StartsWith("edit"))
            {
                // editN copies its text into textN on every change, so edit2 updates text2. The
                // handler returns true for every event.
                int index = Convert.ToInt32(theEdit.Name.Substring(4));

                Widget widget = FindWidget(string.Format("text{0}", index));
                if (widget != null)
                {
                    var text = widget as RichTextWidget;
                    text.Text = theEdit.Text;
                }
            }

            return true;
        }

        #endregion
    }
}
