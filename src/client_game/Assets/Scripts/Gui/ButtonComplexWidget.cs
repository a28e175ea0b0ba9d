/*
 * Button that hosts a horizontal sizer for extra content. Setting the internal_widget attribute
 * creates a widget through the factory by that name and adds it to the sizer as non-flexible. Copy
 * carries the name across, so the copy builds its own widget. Each state update turns off mouse
 * handling for the sizer subtree. setSizeByContent sizes the button to the sizer plus the press
 * offset.
 */
using System;

using UnityEngine;

namespace Gui
{
    public class ButtonComplexWidget : ButtonWidget
    {
        public const string TypeName = "button_complex";
        private Widget _internalWidget = null;
        private SizerWidget _contentSizer = new SizerWidget(SizerWidget.Type.Horizontal);
        private string _internalWidgetName = String.Empty;

        public ButtonComplexWidget()
        {
            if (GetType() == typeof(ButtonComplexWidget))
            {
                Reset();
            }
            // The sizer is added after Reset, so every instance starts with it as a child.
            AddChild(_contentSizer);
        }

        public SizerWidget contentSizer
        {
            get { return _contentSizer; }
        }

        [BindAttribute("internal_widget")]
        public string internalWidgetName
        {
            get
            {
                return _internalWidgetName;
            }
            set
            {
                // Assigning the current name again does nothing. An empty name is stored, but
                // nothing is created.
                if (_internalWidgetName != value)
                {
                    _internalWidgetName = value;
                    if (!String.IsNullOrEmpty(_internalWidgetName))
                    {
                        _internalWidget = Factory.Singleton.CreateWidget(_internalWidgetName);
                        if (_internalWidget != null)
                        {
                            // If the factory returns null, nothing is added and internalWidget
                            // stays null.
                            _contentSizer.AddChild(_internalWidget).SetFlexible(false);
                        }
                    }
                }
            }
        }
        public Widget internalWidget { get { return _internalWidget; } }

        public override void Reset()
        {
            base.Reset();
            ignoreChilds = false;
        }

        
        public override void OnUpdateState()
        {
            base.OnUpdateState();
            // Runs on every state update, so the content never handles mouse input in place of the
            // button.
            _contentSizer.setMouseVisibleRecursive(false);
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            ButtonComplexWidget complex = theWidget as ButtonComplexWidget;
            if (complex != null)
            {
                // Going through the setter makes the copy create its own internal widget instead
                // of sharing the source's.
                internalWidgetName = complex.internalWidgetName;
            }
            return this;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            if (_internalWidget != null)
            {
                // The button's clip is passed down the sizer only when there is an internal
                // widget.
                _contentSizer.setClipRecursive(Clip);
            }
        }

        internal void setSizeByContent()
        {
            Size = _contentSizer.Size;
            // Example: content of 80x30 with a press offset Y of 2 gives a button of 80x32.
            Height += mPressOffset.Y;
        }
    }
}
