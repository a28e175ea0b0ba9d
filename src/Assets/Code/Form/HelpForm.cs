/*
 * Implements the help windows. HelpRaidForm lays out text blocks from the form's markup and
 * HelpClanProgressForm reuses that behaviour under its own form type. Children tagged with a
 * shiftIndex attribute are collected while binding. On each state update, any text taller than its
 * box is grown, and tagged widgets with a higher index are pushed down by the same amount. Both
 * classes check the concrete type in their constructors, so Reset runs once, in the most derived
 * class.
 */
using System;
using System.Collections.Generic;
using Gui;
using Graphics;

namespace Gui
{
    public class HelpClanProgressForm : HelpRaidForm
    {
        public const string TypeName = "HelpClanProgressForm";

        public HelpClanProgressForm()
        {
            // The base constructor skips Reset for subclasses, so this class calls it itself.
            if (this.GetType() == typeof(HelpClanProgressForm))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public static HelpClanProgressForm Show()
        {
            HelpClanProgressForm form = Manager.Singleton.ActivateForm(TypeName, true) as HelpClanProgressForm;
            return form;
        }

    }
       
    /// <summary>
    /// This form displays a tutorial window
    /// </summary> 
    public class HelpRaidForm : Form
    {
        public new const string TypeName = "HelpRaidForm";
        bool                         _bIgnoreNextUpdate;
        /// <summary>
        /// all rich texts
        /// </summary>
        List<KeyValuePair<uint, RichTextWidget>> _textCollection = new List<KeyValuePair<uint, RichTextWidget>>();
        List<KeyValuePair<uint, Widget>> _widgetCollection = new List<KeyValuePair<uint, Widget>>();

        public HelpRaidForm()
        {
            if(this.GetType() == typeof(HelpRaidForm))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Shows this form and/or refreshes it if already opened
        /// </summary>
        public static HelpRaidForm Show()
        {
            HelpRaidForm form = Manager.Singleton.ActivateForm(TypeName, true) as HelpRaidForm;
            return form;
        }

        /// <summary>
        /// Closes this form
        /// </summary>
        public void close()
        {
            // Uses the virtual GetTypeName, so a subclass instance closes its own form type rather
            // than HelpRaidForm.
            Manager.Singleton.DeactivateForm(GetTypeName());
        }
        
        /// <summary>
        /// Handles button events
        /// </summary>
        /// <param name="theButton">Related button</param>
        /// <param name="theEvent">Event type</param>
        /// <param name="theParam">Parametr of event</param>
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent == ButtonEvent.Click && theButton.Name == "globalCloseBtn")
            {
                close();
            }
        }
        
        /// <summary>
        /// Invoked from Manager when child, described in xml as child gets created
        /// </summary>
        /// <param name="theChild">Newly created child</param>
        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);
            string shiftAttribute = String.Empty;
            // The shiftIndex value must parse as an unsigned integer, or uint.Parse throws. Text
            // widgets and other widgets go to separate lists, but both are shifted by the same
            // rule.
            if (theChild.GetAttribute("shiftIndex", ref shiftAttribute))
            {
                RichTextWidget childText = theChild as RichTextWidget;
                if(childText != null)
                {
                    _textCollection.Add(new KeyValuePair<uint, RichTextWidget>(uint.Parse(shiftAttribute), childText));
                }
                else
                {
                    _widgetCollection.Add(new KeyValuePair<uint, Widget>(uint.Parse(shiftAttribute), theChild));
                }
                
            }
        }

        /// <summary>
        /// Form's OnUpdate state
        /// </summary>
        public override void OnUpdateState()
        {
            base.OnUpdateState();
            // A resize invalidates the form and sets this flag, so the next update is skipped
            // instead of measuring again.
            if(_bIgnoreNextUpdate)
            {
                _bIgnoreNextUpdate = false;
                return;
            }
            foreach(KeyValuePair<uint, RichTextWidget> text in _textCollection)
            {
                Geom2d.Size realSize = text.Value.GetActualSize();
                text.Value.Invalidate();
                // Example: a text with index 1 and height 40 needs 60. It grows to 60, and every
                // tracked widget with an index above 1 moves down 20. Widgets with equal or lower
                // indexes stay put.
                if(text.Value.Height < realSize.Height)//text is too big. fix sizes
                {
                    _bIgnoreNextUpdate = true;
                    Invalidate();
                    int widthDiff = realSize.Height - text.Value.Height;
                    text.Value.Size = new Geom2d.Size(text.Value.Size.Width,realSize.Height);

                    //move down other texts
                    foreach(KeyValuePair<uint, RichTextWidget> moveText in _textCollection)
                    {
                        if(moveText.Key > text.Key)
                        {
                            moveText.Value.Position = new Geom2d.Vector(moveText.Value.Position.X, moveText.Value.Position.Y + widthDiff);
                        }
                    }
                    foreach(KeyValuePair<uint, Widget> moveWgt in _widgetCollection)
                    {
                        if(moveWgt.Key > text.Key)
                        {
                            moveWgt.Value.Position = new Geom2d.Vector(moveWgt.Value.Position.X, moveWgt.Value.Position.Y + widthDiff);
                        }
                    }
                }
            }

        }
    }
}
