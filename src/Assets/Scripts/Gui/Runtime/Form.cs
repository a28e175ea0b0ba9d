/*
 * Is the top-level widget of an active window. Manager creates it, builds its tree from the layout
 * and calls BindWidgets on it before OnActivate, and on close calls OnDeactivate before releasing
 * it. Its own layout attributes pick the tooltip form and delay that Manager uses for its widgets,
 * and the sounds its button and checkbox handlers play. Its rectangle is placed against the scaled
 * screen instead of a parent. The virtual handlers receive events by widget kind, and the base
 * versions only play sounds.
 */
using Common;
using Geom2d;
using UnityEngine;

namespace Gui
{
    /// <summary>A top-level window: built by Manager from its layout, it binds its widgets and receives their events.</summary>
    public class Form : AnchorWidget
    {
        public const string TypeName = "form";

        /// <summary>
        /// Manager.UpdateMousePosition passes this name and the delay below to ToolTip.Show when
        /// the mouse enters a widget of this form that has tooltip text.
        /// </summary>
        [BindAttribute("tooltip_form")]
        protected string mToolTipName = "ToolTipForm";
        [BindAttribute("tooltip_delay")]
        protected float mToolTipDelay = 0.5f;
        /// <summary>
        /// An empty sound name means no sound. A non-empty one is played through SoundManager on
        /// button clicks and on every checkbox event.
        /// </summary>
        [BindAttribute("sound_button")]
        protected string mSoundButton = string.Empty;
        [BindAttribute("sound_checkbox")]
        protected string mSoundCheckbox = string.Empty;

        /// <summary>
        /// Called with FormEvent.Activate or FormEvent.Deactivate and a null parameter.
        /// </summary>
        public FormListener Listener;

        public Form()
        {
            // Reset runs here only when the object is exactly a Form; subclasses skip it in this
            // constructor.
            if (GetType() == typeof(Form))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public string ToolTipName
        {
            get { return mToolTipName; }
            set { mToolTipName = value; }
        }

        public float ToolTipDelay
        {
            get { return mToolTipDelay; }
            set { mToolTipDelay = value; }
        }

        public override Widget Copy(Widget theWidget)
        {
            // The base fields are copied first; the form's own fields are copied only when the
            // source is a Form. Listener is not copied.
            base.Copy(theWidget);
            Form aForm = theWidget as Form;
            if (aForm != null)
            {
                mToolTipName = aForm.mToolTipName;
                mToolTipDelay = aForm.mToolTipDelay;
                mSoundButton = aForm.mSoundButton;
                mSoundCheckbox = aForm.mSoundCheckbox;
            }
            return this;
        }

        public override Widget Clone()
        {
            // The clone is always a plain Form holding the copied values, even when this object is
            // a subclass.
            return new Form().Copy(this);
        }

        /// <summary>Hands every widget of the tree to the [BindWidget] fields that want its name, and to OnBindWidget.</summary>
        public void BindWidgets(Widget theWidget)
        {
            // The form itself is neither bound nor passed to OnBindWidget, but its children are
            // walked. WantWidget filters by name before BindWidget, while OnBindWidget sees every
            // descendant, depth-first in child order.
            if (theWidget != this && WantWidget(theWidget.Name))
            {
                BindWidget(theWidget.Name, theWidget);
            }
            if (theWidget != this)
            {
                OnBindWidget(theWidget);
            }
            for (System.Collections.Generic.LinkedListNode<Widget> it = theWidget.FirstChild; it != null; it = it.Next)
            {
                BindWidgets(it.Value);
            }
        }

        public virtual void OnBindWidget(Widget theChild) { }

        /// <summary>A form has no parent: its anchors place it on the screen.</summary>
        public override void UpdateAnchorState()
        {
            // Example on a scaled 1280x800 screen with margins Left 10 and Right 20: Fill width is
            // 1280-10-20 = 1250. A centred 400-wide form gets X = (1280-400-30)/2 + 10 = 435
            // before the offset.
            Size screen = Manager.Singleton.ScaledSize;
            RectIndent m = AnchorMargin;
            if (AutoSize == WidgetAutoSize.Width || AutoSize == WidgetAutoSize.Fill)
            {
                mRect.Width = screen.width - m.Left - m.Right;
            }
            if (AutoSize == WidgetAutoSize.Height || AutoSize == WidgetAutoSize.Fill)
            {
                mRect.Height = screen.height - m.Top - m.Bottom;
            }
            switch (VertAnchor)
            {
                case WidgetVertAnchor.Top: mRect.Y = m.Top + AnchorOffset.y; break;
                case WidgetVertAnchor.Center: mRect.Y = (screen.height - mRect.Height - m.Top - m.Bottom) / 2 + m.Top + AnchorOffset.y; break;
                case WidgetVertAnchor.Bottom: mRect.Y = screen.height - mRect.Height - m.Bottom + AnchorOffset.y; break;
            }
            switch (HorzAnchor)
            {
                case WidgetHorzAnchor.Left: mRect.X = m.Left + AnchorOffset.x; break;
                case WidgetHorzAnchor.Center: mRect.X = (screen.width - mRect.Width - m.Left - m.Right) / 2 + m.Left + AnchorOffset.x; break;
                case WidgetHorzAnchor.Right: mRect.X = screen.width - mRect.Width - m.Right + AnchorOffset.x; break;
            }
        }

        /// <summary>True while the form is open (in the Manager's list of active forms).</summary>
        public bool isActive
        {
            // A linear search of the active list on every read.
            get { return Manager.Singleton.FindForm(this) != null; }
        }

        public virtual void OnActivate()
        {
            if (Listener != null)
            {
                Listener(this, FormEvent.Activate, null);
            }
        }

        public virtual void OnDeactivate()
        {
            if (Listener != null)
            {
                Listener(this, FormEvent.Deactivate, null);
            }
        }

        public virtual void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            // Only Click plays the button sound; other button events do nothing in the base
            // version.
            if (theEvent == ButtonEvent.Click && !string.IsNullOrEmpty(mSoundButton))
            {
                Audio.SoundManager.Singleton.PlaySound(mSoundButton);
            }
        }

        public virtual void OnCheckboxEvent(CheckboxWidget theCheckbox, CheckboxEvent theEvent)
        {
            // Unlike buttons, every checkbox event plays the sound.
            if (!string.IsNullOrEmpty(mSoundCheckbox))
            {
                Audio.SoundManager.Singleton.PlaySound(mSoundCheckbox);
            }
        }

        public virtual void OnScrollEvent(ScrollBarWidget theScrollBar, ScrollBarEvent theEvent, object theParam) { }

        public virtual void OnSliderEvent(SliderWidget theSlider, SliderEvent theEvent, object theParam) { }

        public virtual void OnComboBoxEvent(ComboBoxWidget theComboBox, ComboBoxEvent theEvent, object theParam) { }

        public virtual void OnHintAreaEvent(HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3) { }

        /// <summary>Resolves a context parameter of a text shown in this form; sets theResult when it knows theName.</summary>
        public virtual void OnContextParam(string theName, ref string theValue, ref bool theResult) { }

        /// <summary>Whether a mouse press on this form closes the open tool forms (tooltips).</summary>
        public virtual bool NeedRemoveToolFormsOnMouseButtonDown(KeyCode theKey, Vector thePos)
        {
            // Manager passes the press position relative to this form. An override that returns
            // false keeps tooltips open for presses on this form.
            return true;
        }
    }
}
