/*
 * Builds forms from layouts found through the description index, caching each parsed layout file.
 * Active forms are kept in a list in draw order, with tool forms after every normal form. Hit
 * testing walks that list from the top, skipping tool forms and stopping at a modal one. The
 * focus, pressed and hovered widgets are cleared through ForgetWidget when their form closes.
 * InvalidateLayout only sets a flag, and UpdateState applies it to every form before updating
 * their state. The per-frame methods and input entry points are called from outside.
 */
using System.Collections.Generic;
using Common.Logger;
using Geom2d;
using UnityEngine;

namespace Gui
{
    /// <summary>
    /// The GUI runtime: builds forms from their layouts, keeps the active ones (bottom to top), routes the mouse and
    /// the keyboard to them, and updates and draws them each frame.
    /// </summary>
    public class Manager
    {
        /// <summary>
        /// Created with the class, and the constructor is protected, so this is the only instance
        /// here.
        /// </summary>
        public static readonly Manager Singleton = new Manager();
        private static readonly Logger _log = Logger.get(typeof(Manager));

        /// <summary>The form and widget index (a Resources text asset).</summary>
        public const string DescriptionsFile = "gui/descriptions";

        /// <summary>
        /// Draw order, bottom first. Tool forms always follow every normal form.
        /// </summary>
        private readonly LinkedList<FormData> _forms = new LinkedList<FormData>();
        /// <summary>
        /// Parsed layouts keyed by file name. Each file is parsed once and reused by every later
        /// form or custom widget that resolves to it.
        /// </summary>
        private readonly Dictionary<string, XmlStorage> _layouts = new Dictionary<string, XmlStorage>();
        private bool _descriptionsLoaded;
        /// <summary>
        /// Read once at type initialisation; CheckScreenResolution replaces it later.
        /// </summary>
        private Size _screen = new Size(Screen.width, Screen.height);
        private float _scale = 1f;
        private bool _fullScreen;
        /// <summary>
        /// RES_ANY lets FindBestResolution choose from the scaled screen size.
        /// </summary>
        private Resolution _forcedResolution = Resolution.RES_ANY;
        /// <summary>
        /// Starts true, so the first UpdateState invalidates every form.
        /// </summary>
        private bool _layoutInvalid = true;
        /// <summary>
        /// These may point into any active form. DeactivateForm clears them through ForgetWidget
        /// before the form is released.
        /// </summary>
        private Widget _focus;
        private Widget _pressed;
        private Widget _over;
        private Form _overForm;
        private Vector _mouse;

        public event ManagerListener Listener;

        public bool TouchScrolling { get; set; }

        protected Manager() { }

        #region Forms
        public Form ActivateForm(string theAlias)
        {
            return ActivateForm(theAlias, false);
        }

        public Form ActivateForm(string theAlias, bool theModal)
        {
            return _activate(theAlias, theModal, false);
        }

        public Form ActivateToolForm(string theAlias)
        {
            return _activate(theAlias, false, true);
        }

        private Form _activate(string theAlias, bool theModal, bool theTool)
        {
            // An alias that is already open is returned as it is, matched by name or type name.
            // theModal and theTool of the repeated call are ignored.
            Form form = FindForm(theAlias);
            if (form != null)
            {
                return form;
            }
            form = Factory.Singleton.CreateForm(theAlias);
            // A form without a layout is still opened, empty, after logging the error.
            if (!_load(form, theAlias, true))
            {
                _log.Error("Form \"{0}\" has no layout.", theAlias);
            }
            // Naming the form after its alias when the layout gave no name lets FindForm(theAlias)
            // find it later.
            if (string.IsNullOrEmpty(form.Name))
            {
                form.Name = theAlias;
            }
            FormData data = new FormData(form, theModal, theTool);
            // With forms [A, B, tip], activating C gives [A, B, C, tip]. A tool form is always
            // appended last.
            LinkedListNode<FormData> firstTool = _firstTool();
            if (theTool || firstTool == null)
            {
                _forms.AddLast(data);
            }
            else
            {
                _forms.AddBefore(firstTool, data);
            }
            form.InRenderQueue = true;
            // Binding happens after the form is in the list and before OnActivate, so OnActivate
            // already sees the bound fields.
            form.BindWidgets(form);
            if (!theTool)
            {
                // Tool forms never take the focus, so opening a tooltip does not move keyboard
                // input.
                SetFocus(form);
            }
            // The new form's layout is computed at the next UpdateState, not here.
            InvalidateLayout();
            form.OnActivate();
            return form;
        }

        private LinkedListNode<FormData> _firstTool()
        {
            for (LinkedListNode<FormData> it = _forms.First; it != null; it = it.Next)
            {
                if (it.Value.Tool)
                {
                    return it;
                }
            }
            return null;
        }

        public bool DeactivateForm(string theAlias)
        {
            return DeactivateForm(FindForm(theAlias));
        }

        /// <summary>Closes an active form and releases its widgets (a form is made anew each time); false when it was not active.</summary>
        public bool DeactivateForm(Form theForm)
        {
            LinkedListNode<FormData> node = FindForm(theForm);
            if (node == null)
            {
                return false;
            }
            // The node is removed and the manager's references into the form are cleared before
            // any notification. Release runs last, after OnDeactivate and OnFinalRemove.
            _forms.Remove(node);
            ForgetWidget(theForm, true);
            theForm.InRenderQueue = false;
            InvalidateLayout();
            theForm.OnDeactivate();
            theForm.OnFinalRemove();
            theForm.Release();
            // If the closed form held the focus, ForgetWidget cleared it, and the focus moves to
            // the topmost remaining non-tool form, or to null.
            if (_focus == null)
            {
                SetFocus(GetFocusForm());
            }
            return true;
        }

        public void DeactivateAllForms()
        {
            // Each pass closes the topmost form, so tool forms go first, and the loop ends when
            // the list is empty.
            while (_forms.Count > 0)
            {
                DeactivateForm(_forms.Last.Value.Form);
            }
        }

        public Form FindForm(string theAlias)
        {
            // Searches from the top, so when two active forms share a name, the topmost one is
            // returned.
            for (LinkedListNode<FormData> it = _forms.Last; it != null; it = it.Previous)
            {
                if (it.Value.Form.Name == theAlias || it.Value.Form.GetTypeName() == theAlias)
                {
                    return it.Value.Form;
                }
            }
            return null;
        }

        public LinkedListNode<FormData> FindForm(Form theForm)
        {
            // Compares by reference from the bottom; null means the form is not active.
            for (LinkedListNode<FormData> it = _forms.First; it != null; it = it.Next)
            {
                if (it.Value.Form == theForm)
                {
                    return it;
                }
            }
            return null;
        }

        /// <summary>The form that has the focus, else the topmost form that is not a tool form.</summary>
        public Form GetFocusForm()
        {
            // The focus's root may be a form that is no longer active, hence the check against the
            // list.
            Form focused = _focus != null ? _focus.Root as Form : null;
            if (focused != null && FindForm(focused) != null)
            {
                return focused;
            }
            for (LinkedListNode<FormData> it = _forms.Last; it != null; it = it.Previous)
            {
                if (!it.Value.Tool)
                {
                    return it.Value.Form;
                }
            }
            return null;
        }
        #endregion

        #region Layouts
        private void _loadDescriptions()
        {
            if (!_descriptionsLoaded)
            {
                // The flag is set before loading, so a failed load is not repeated and its error
                // is logged once.
                _descriptionsLoaded = true;
                if (!DescriptionManager.Singleton.Load(DescriptionsFile))
                {
                    _log.Error("Can't load the GUI descriptions \"{0}\".", DescriptionsFile);
                }
            }
        }

        /// <summary>Fills a custom widget with the layout that the index gives for its alias.</summary>
        public void LoadCustomWidget(Widget theWidget, string theAlias)
        {
            _load(theWidget, theAlias, false);
        }

        private bool _load(Widget theWidget, string theAlias, bool theForm)
        {
            _loadDescriptions();
            // Forms and custom widgets are looked up in separate description tables.
            Description desc = theForm ? DescriptionManager.Singleton.GetFormDescription(theAlias)
                : DescriptionManager.Singleton.GetWidgetDescription(theAlias);
            if (desc == null)
            {
                return false;
            }
            // The file depends on the resolution chosen at build time. Forms built after a
            // resolution change may use another file, while open forms keep theirs.
            string file = desc.GetFileName(Platform.Pc, GameCore.socialNetworkID, FindBestResolution(), string.Empty);
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }
            XmlStorage layout;
            if (!_layouts.TryGetValue(file, out layout))
            {
                // The cache key is the file name alone, so later widgets reuse the storage created
                // for the first one.
                layout = new XmlStorage(theWidget, file);
                _layouts[file] = layout;
            }
            if (layout.Head() == null)
            {
                return false;
            }
            // Attributes and children are applied onto the widget that is passed in, not onto a
            // new one.
            _build(theWidget, layout.Head());
            return true;
        }

        /// <summary>Sets a widget's attributes from its layout node and creates its children.</summary>
        private static void _build(Widget theWidget, XmlStorage.Node theNode)
        {
            for (int i = 0; i < theNode.AttributesNumber(); ++i)
            {
                string name = theNode.AttributeName(i);
                string value = theNode.AttributeValue(i);
                int id = theNode.AttributeID(i);
                // An attribute id of int.MaxValue sends the value to BindAttribute, a non-negative
                // id goes to SetAttribute, and a negative id keeps the raw text in UserAttrs under
                // its name.
                if (id == int.MaxValue)
                {
                    theWidget.BindAttribute(name, value);
                }
                else if (id >= 0)
                {
                    theWidget.SetAttribute(id, value);
                }
                else
                {
                    theWidget.UserAttrs[name] = value;
                }
            }
            for (int i = 0; i < theNode.ChildrenNumber(); ++i)
            {
                XmlStorage.Node childNode = theNode.GetChild(i);
                // Each child is created from its node's widget name and fully built before it is
                // added, so AddChild receives a complete subtree.
                Widget child = Factory.Singleton.CreateWidget(childNode.WidgetName());
                _build(child, childNode);
                theWidget.AddChild(child);
            }
        }
        #endregion

        #region Focus and layout
        public Widget OverWidget
        {
            get { return _over; }
        }

        public void SetFocus(Widget theWidget)
        {
            if (_focus == theWidget)
            {
                return;
            }
            Widget old = _focus;
            // _focus changes before the LostFocus and GotFocus calls, so both handlers already see
            // the new focus.
            _focus = theWidget;
            if (old != null)
            {
                old.LostFocus();
            }
            if (theWidget != null)
            {
                theWidget.GotFocus();
            }
        }

        public bool IsFocusedChild(Widget theWidget)
        {
            // True when theWidget is the focused widget or any ancestor of it.
            for (Widget w = _focus; w != null; w = w.Parent)
            {
                if (w == theWidget)
                {
                    return true;
                }
            }
            return false;
        }

        public void InvalidateLayout()
        {
            _layoutInvalid = true;
        }

        /// <summary>Drops the references that the manager keeps to a widget (or to anything inside it) that goes away.</summary>
        public void ForgetWidget(Widget theWidget, bool theRecursive)
        {
            // With theRecursive false only exact references are cleared; with true, references to
            // any descendant are cleared too. Closing a form whose edit field has the focus
            // therefore clears _focus.
            if (_isInside(_focus, theWidget, theRecursive))
            {
                _focus = null;
            }
            if (_isInside(_pressed, theWidget, theRecursive))
            {
                _pressed = null;
            }
            if (_isInside(_over, theWidget, theRecursive))
            {
                _over = null;
            }
        }

        private static bool _isInside(Widget theWidget, Widget theAncestor, bool theRecursive)
        {
            // When the walk is not recursive, the loop checks theWidget once and stops.
            for (Widget w = theWidget; w != null; w = theRecursive ? w.Parent : null)
            {
                if (w == theAncestor)
                {
                    return true;
                }
            }
            return false;
        }

        public void UpdateCursor()
        {
            // With no widget under the mouse, the empty name restores the system arrow.
            CursorManager.Singleton.SetCursor(_over != null ? _over.GetCursor() : string.Empty);
        }

        public void InvalidateAllText()
        {
            foreach (FormData data in _forms)
            {
                // Walks every widget of every active form, at all depths.
                data.Form.ForEachChild(true, w =>
                {
                    RichTextWidget text = w as RichTextWidget;
                    if (text != null)
                    {
                        text.InvalidateText();
                    }
                });
            }
        }
        #endregion

        #region Screen
        public float ScaleFactor
        {
            get { return _scale; }
        }

        public Size ScaledSize
        {
            // For example, a 1600x1000 screen at scale 0.8 gives 1280x800. The int casts truncate
            // fractions.
            get { return new Size((int)(_screen.width * _scale), (int)(_screen.height * _scale)); }
        }

        public Geom2d.Rect ScaledRect
        {
            get { return new Geom2d.Rect(0, 0, ScaledSize.width, ScaledSize.height); }
        }

        public Vector MousePosition
        {
            get { return _mouse; }
        }

        public Vector ScaledMousePosition
        {
            // The mouse is kept in screen pixels and scaled here for hit tests and local
            // coordinates.
            get { return _mouse * _scale; }
        }

        public void CheckScreenResolution(Size theScreen, float theScale)
        {
            // Layout and the listener are touched only when the size or the scale actually
            // changes.
            if (theScreen != _screen || theScale != _scale)
            {
                _screen = theScreen;
                _scale = theScale;
                InvalidateLayout();
                _raise(ManagerEvent.ScreenResoulution, theScreen, theScale);
            }
        }

        public void CheckScreenMode(bool theFullScreen)
        {
            if (theFullScreen != _fullScreen)
            {
                _fullScreen = theFullScreen;
                _raise(ManagerEvent.ScreenMode, theFullScreen, null);
            }
        }

        public void ForceResolution(Resolution theResolution)
        {
            _forcedResolution = theResolution;
        }

        /// <summary>The largest layout resolution that fits the scaled screen (or the forced one).</summary>
        public Resolution FindBestResolution()
        {
            // Example: scaled 1366x768 fails the first test on height, meets 1024x600 and gives
            // RES_1024x600. Anything smaller than 1024x600 gets RES_800x480.
            if (_forcedResolution != Resolution.RES_ANY)
            {
                return _forcedResolution;
            }
            Size size = ScaledSize;
            if (size.width >= 1280 && size.height >= 800)
            {
                return Resolution.RES_1280x800;
            }
            if (size.width >= 1024 && size.height >= 600)
            {
                return Resolution.RES_1024x600;
            }
            return Resolution.RES_800x480;
        }
        #endregion

        #region Frame
        public void Update(float theDelta)
        {
            // A copy is iterated, so a form's update may open or close forms without breaking the
            // loop.
            foreach (FormData data in new List<FormData>(_forms))
            {
                data.Form.Update(theDelta);
            }
            ToolTip.Update(theDelta);
        }

        public void UpdateData()
        {
            foreach (FormData data in new List<FormData>(_forms))
            {
                data.Form.UpdateData();
            }
        }

        public void UpdateState()
        {
            if (_layoutInvalid)
            {
                _layoutInvalid = false;
                // This loop runs over the live list, so Invalidate must not open or close forms.
                foreach (FormData data in _forms)
                {
                    data.Form.Invalidate();
                }
            }
            foreach (FormData data in new List<FormData>(_forms))
            {
                data.Form.UpdateState();
            }
        }

        public void Draw(Graphics.Render theRender)
        {
            // The geometry id returned by each form is passed to the next one, bottom to top,
            // starting from -1. The Render event follows all the forms.
            int geometryId = -1;
            foreach (FormData data in _forms)
            {
                geometryId = data.Form.Draw(theRender, geometryId);
            }
            _raise(ManagerEvent.Render, theRender, null);
        }
        #endregion

        #region Input
        /// <summary>The widget under a point of the scaled screen: tool forms are not hit, and nothing under a modal form.</summary>
        private Widget _hitTest(Vector thePos)
        {
            // Walks from the top and skips tool forms. A modal form returns its hit even when that
            // is null, so with [A, M modal] a point outside M hits nothing in A.
            for (LinkedListNode<FormData> it = _forms.Last; it != null; it = it.Previous)
            {
                if (it.Value.Tool)
                {
                    continue;
                }
                Widget hit = it.Value.Form.HitTest(thePos);
                if (hit != null || it.Value.Modal)
                {
                    return hit;
                }
            }
            return null;
        }

        private Vector _local(Widget theWidget)
        {
            // Local coordinates are the scaled mouse position minus the widget's world position.
            return ScaledMousePosition - theWidget.WorldPosition;
        }

        public void UpdateMousePosition(Vector thePos)
        {
            // The hover is recomputed even when the position has not changed, so forms opened or
            // closed under a still mouse update it. Move and drag need real movement.
            bool moved = thePos != _mouse;
            _mouse = thePos;
            Widget over = _hitTest(ScaledMousePosition);
            if (over != _over)
            {
                Widget old = _over;
                _over = over;
                if (old != null)
                {
                    old.MouseLeave();
                }
                // The tooltip is requested before MouseEnter and only for widgets whose root is a
                // form.
                IToolTipOwner owner = over as IToolTipOwner;
                Form ownerForm = over != null ? over.Root as Form : null;
                if (owner != null && owner.ToolTip != null && !owner.ToolTip.IsEmpty && ownerForm != null)
                {
                    // a widget's tooltip text shows after its form's delay (a widget may show its own in MouseEnter)
                    ToolTip.Show(over, ownerForm.ToolTipName, ownerForm.ToolTipDelay);
                }
                if (over != null)
                {
                    over.MouseEnter();
                }
                // The order is leave, tooltip, enter, OverWidgetChanged, then OverFormChanged,
                // then the cursor update.
                _raise(ManagerEvent.OverWidgetChanged, old, over);
                Form overForm = over != null ? over.Root as Form : null;
                if (overForm != _overForm)
                {
                    _raise(ManagerEvent.OverFormChanged, _overForm, overForm);
                    _overForm = overForm;
                }
                UpdateCursor();
            }
            if (!moved)
            {
                return;
            }
            // While a button is held, the pressed widget gets drags wherever the mouse goes, and
            // the hovered widget gets no MouseMove.
            if (_pressed != null)
            {
                _pressed.MouseDrag(_local(_pressed));
            }
            else if (_over != null)
            {
                _over.MouseMove(_local(_over));
            }
            _raise(ManagerEvent.MouseMove, ScaledMousePosition, null);
        }

        public void MouseButtonDown(KeyCode theKey, Vector thePos)
        {
            UpdateMousePosition(thePos);
            Form overForm = _over != null ? _over.Root as Form : null;
            // A press outside every form always closes the tool forms; a form can keep them open
            // through its override.
            if (overForm == null || overForm.NeedRemoveToolFormsOnMouseButtonDown(theKey, _local(overForm)))
            {
                _removeToolForms();
            }
            // _pressed is set even when it is null. MouseFocus runs before the widget's own
            // MouseButtonDown, so the widget already has the focus there.
            _pressed = _over;
            if (_over != null)
            {
                MouseFocus();
                _over.MouseButtonDown(theKey, _local(_over));
            }
            _raise(ManagerEvent.MouseButtonDown, theKey, ScaledMousePosition);
        }

        public void MouseButtonUp(KeyCode theKey, Vector thePos)
        {
            UpdateMousePosition(thePos);
            Widget pressed = _pressed;
            // The release goes to the widget that got the press, not to the one under the mouse
            // now, and _pressed is already cleared when it runs.
            _pressed = null;
            if (pressed != null)
            {
                pressed.MouseButtonUp(theKey, _local(pressed));
            }
            _raise(ManagerEvent.MouseButtonUp, theKey, ScaledMousePosition);
        }

        public void MouseButtonClick(KeyCode theKey, Vector thePos, int theClickCount)
        {
            UpdateMousePosition(thePos);
            if (_over != null)
            {
                _over.MouseButtonClick(theKey, _local(_over), theClickCount);
            }
        }

        public void MouseWheel(float theValue)
        {
            // Uses the last hovered widget without reading a new mouse position.
            if (_over != null)
            {
                _over.MouseWheel(theValue);
            }
        }

        /// <summary>Gives the focus to the widget under the mouse, or to the nearest parent that wants it, or to its form.</summary>
        public void MouseFocus()
        {
            Widget w = _over;
            // Climbs until a widget wants the focus. The root stops the climb even if it doesn't
            // want it, which is how the form gets the focus.
            while (w != null && !w.WantFocus && w.Parent != null)
            {
                w = w.Parent;
            }
            if (w != null)
            {
                SetFocus(w);
            }
        }

        public void TouchScroll(Vector theDelta)
        {
            // Only the nearest widget implementing ITouchScrollWidget, from the hovered widget
            // upward, receives the delta.
            for (Widget w = _over; w != null; w = w.Parent)
            {
                Interfaces.ITouchScrollWidget scroll = w as Interfaces.ITouchScrollWidget;
                if (scroll != null)
                {
                    scroll.OnTouchScroll(theDelta);
                    return;
                }
            }
        }

        private Widget _keyTarget()
        {
            // Keys go to the focused widget, else to the focus form as GetFocusForm picks it. With
            // no forms nothing receives them.
            return _focus != null ? _focus : GetFocusForm();
        }

        public void KeyDown(KeyCode theKey)
        {
            Widget target = _keyTarget();
            if (target != null)
            {
                target.KeyDown(theKey);
            }
        }

        public void KeyUp(KeyCode theKey)
        {
            Widget target = _keyTarget();
            if (target != null)
            {
                target.KeyUp(theKey);
            }
        }

        public void KeyPress(KeyCode theKey)
        {
            Widget target = _keyTarget();
            if (target != null)
            {
                target.KeyPress(theKey);
            }
        }

        public void KeyChar(char theChar)
        {
            Widget target = _keyTarget();
            if (target != null)
            {
                target.KeyChar(theChar);
            }
        }

        private void _removeToolForms()
        {
            for (LinkedListNode<FormData> it = _forms.Last; it != null;)
            {
                // The previous node is saved first because DeactivateForm removes the current one
                // from the list.
                LinkedListNode<FormData> prev = it.Previous;
                if (it.Value.Tool)
                {
                    DeactivateForm(it.Value.Form);
                }
                it = prev;
            }
        }
        #endregion

        private void _raise(ManagerEvent theEvent, object theParam0, object theParam1)
        {
            if (Listener != null)
            {
                // Parameters depend on the event, for example the old and new widget for
                // OverWidgetChanged, or the key and scaled position for mouse buttons.
                Listener(this, theEvent, theParam0, theParam1);
            }
        }
    }
}
