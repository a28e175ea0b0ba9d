/*
 * General-purpose message box with a text and one of three button groups. Show activates the form,
 * fills the text, optionally as a TextManager template, stores the callback and sets btnMode. The
 * btnMode setter shows only the matching group. Any button click deactivates the form and, if a
 * callback is set, reports the pressed button by mapping the widget's name to the Button enum.
 */
using Common;
using System;
using Gui;
using SharedTypes;

namespace Gui
{
   public class SimpleMessageBox : Form
   {
      public const string TypeName   = "SimpleMessageBox";

      public enum Button
      {
         Unknown       = 0,
         Ok            = 1,
         Yes           = 2,
         No            = 3,
         Cancel        = 4,
      }

      /// <summary>
      /// YesOnly is the same value as Ok, so it shows the OkBtn group. NoButtons equals Unknown and
      /// hides every group through the default branch.
      /// </summary>
      public enum ButtonsMode
      {
         Unknown          = 0,
         Ok               = 1,
         YesNo            = 2,
         YesNoCancel      = 3,
         YesOnly          = Ok,
         NoButtons        = Unknown,
      }

      /// <summary>
      /// Receives the pressed button, or Unknown when the button's name matches none of the known
      /// names.
      /// </summary>
      public delegate void msgBoxClosed(Button btn);


      private   ButtonsMode       _btnMode;

      public msgBoxClosed closeCallback;

      public SimpleMessageBox()
      {
         if(this.GetType() == typeof(SimpleMessageBox))
            this.Reset();
      }

      [BindWidget("text")]
      protected   RichTextWidget             mTextWidget    = null;

      public ButtonsMode btnMode
      {
         get  {   return _btnMode;   }
         set
         {
            // The group widgets are looked up by name on every set. A group that is missing is
            // skipped, so at most one group is visible.
            _btnMode = value;
            Widget okBtn = FindWidget("OkBtn");
            Widget yesNoBtn = FindWidget("YesNoBtn");
            Widget yesNoCancelBtn = FindWidget("YesNoCancelBtn");

            switch (_btnMode)
            {
               case ButtonsMode.Ok : 
                  if(okBtn != null)
                     okBtn.Visible = true;
                  if (yesNoBtn != null)
                     yesNoBtn.Visible = false;
                  if(yesNoCancelBtn != null)
                     yesNoCancelBtn.Visible = false;
                  break;
               case ButtonsMode.YesNo :
                  if (okBtn != null)
                     okBtn.Visible = false;
                  if (yesNoBtn != null)
                     yesNoBtn.Visible = true;
                  if (yesNoCancelBtn != null)
                     yesNoCancelBtn.Visible = false;
                  break;
               case ButtonsMode.YesNoCancel :
                  if (okBtn != null)
                     okBtn.Visible = false;
                  if (yesNoBtn != null)
                     yesNoBtn.Visible = false;
                  if (yesNoCancelBtn != null)
                     yesNoCancelBtn.Visible = true;
                  break;
               default :
                  if (okBtn != null)
                     okBtn.Visible = false;
                  if (yesNoBtn != null)
                     yesNoBtn.Visible = false;
                  if (yesNoCancelBtn != null)
                     yesNoCancelBtn.Visible = false;
                  break;
            }
         }
      }
      
      public System.String Text
      {
         // Returns an empty string when no text widget is bound. The setter then does nothing.
         get   {  return  mTextWidget == null ? System.String.Empty : mTextWidget.Text;  }
         set   
         {
            if (mTextWidget == null)
               return;
            mTextWidget.Text = value;
         }
      }

      public override System.String     GetTypeName()  {return TypeName;}

      public override Widget              Copy(Widget theWidget)
      {
         base.Copy(theWidget);
         SimpleMessageBox     other = theWidget as SimpleMessageBox;
         if(other != null)
         {
         }
         return this;
      }

      /// <summary>
      /// Copy adds nothing beyond the base copy, so a clone carries only the state Widget.Copy
      /// transfers.
      /// </summary>
      public override Widget              Clone()  {  return new SimpleMessageBox().Copy(this);    }

      public override void                OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, System.Object theParam)
      {
         // Only clicks are handled, and the base handler is not called here. The form is
         // deactivated by its Name before any callback runs.
         if(theEvent == ButtonEvent.Click)
         {
            Manager.Singleton.DeactivateForm(this.Name);

            if(this.closeCallback == null)
               return;
            
            Button      btn = Button.Unknown;
            // Maps "ok_button", "yes_button", "no_button" and "cancel_button" to the enum. Any
            // other name reports Unknown.
            if(theButton.Name == "ok_button")                  btn = Button.Ok;
            else  if(theButton.Name == "yes_button")           btn = Button.Yes;
            else  if(theButton.Name == "no_button")            btn = Button.No;
            else  if(theButton.Name == "cancel_button")        btn = Button.Cancel;

            this.closeCallback(btn);
         }
      }

      public static SimpleMessageBox Show(System.String theText, bool isTemplate)
      {
         // Shows only the Ok button, with no callback and no template parameters.
         return Show(theText, isTemplate, ButtonsMode.Ok, null, null);
      }

      public static SimpleMessageBox Show(System.String theText, bool isTemplate, ButtonsMode btnMode, msgBoxClosed callback, params System.Object[] templateParams)
      {
         SimpleMessageBox form = Manager.Singleton.ActivateForm(TypeName, true) as SimpleMessageBox;
         
         // Returns null when activation did not yield a SimpleMessageBox.
         if(form == null)
            return form;
         
         // When isTemplate is true, theText goes to ParseAndFormat with templateParams. Otherwise
         // it is shown as given.
         form.mTextWidget.Format(isTemplate ? Common.TextManager.Singleton.ParseAndFormat(theText, templateParams) : theText);
         form.closeCallback = callback;
         // Assigned through the property so that button visibility updates. The state refresh and
         // layout invalidation follow.
         form.btnMode = btnMode;
         form.UpdateState();
         Manager.Singleton.InvalidateLayout();

         return form;
      }
   }
}
