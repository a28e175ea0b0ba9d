using Geom2d;

namespace Gui
{
    /// <summary>
    /// Shows one tool form at a time for a widget under the mouse: after its delay, next to the widget (or a point),
    /// with the widget's tooltip text; Show hides it again when the mouse leaves the widget, ForceShow keeps it until Hide.
    /// </summary>
    public static class ToolTip
    {
        private static ToolTipForm _form;
        private static IToolTipOwner _owner;
        private static float _delay;
        private static bool _force;

        public static ToolTipForm Show(Widget theOwner, string theForm, float theDelay)
        {
            return _show(theOwner as IToolTipOwner, theOwner.WorldRect, theForm, theDelay, false);
        }

        public static ToolTipForm Show(Widget theOwner, Vector thePos, string theForm, float theDelay)
        {
            return _show(theOwner as IToolTipOwner, new Rect(thePos.x, thePos.y, 0, 0), theForm, theDelay, false);
        }

        public static ToolTipForm ForceShow(Widget theOwner, string theForm, float theDelay)
        {
            return _show(theOwner as IToolTipOwner, theOwner.WorldRect, theForm, theDelay, true);
        }

        public static ToolTipForm ForceShow(IToolTipOwner theOwner, Vector thePos, string theForm, float theDelay)
        {
            return _show(theOwner, new Rect(thePos.x, thePos.y, 0, 0), theForm, theDelay, true);
        }

        private static ToolTipForm _show(IToolTipOwner theOwner, Rect theAnchor, string theForm, float theDelay, bool theForce)
        {
            if (theOwner != null && !string.IsNullOrEmpty(theOwner.ToolTip.Form))
            {
                theForm = theOwner.ToolTip.Form;
            }
            if (_form != null && _form.Name != theForm)
            {
                Hide(_form.Name);
            }
            _form = Manager.Singleton.ActivateToolForm(theForm) as ToolTipForm;
            if (_form == null)
            {
                Manager.Singleton.DeactivateForm(theForm);
                return null;
            }
            _owner = theOwner;
            _delay = theDelay;
            _force = theForce;
            _form.Show(theOwner != null ? theOwner.ToolTip : null, theAnchor);
            _form.Visible = theDelay <= 0f;
            return _form;
        }

        public static void Hide(string theForm)
        {
            if (_form != null && _form.Name == theForm)
            {
                _form = null;
                _owner = null;
            }
            Manager.Singleton.DeactivateForm(theForm);
        }

        /// <summary>Counts the delay down and hides the tooltip of an owner that the mouse left.</summary>
        public static void Update(float theDelta)
        {
            if (_form == null)
            {
                return;
            }
            if (Manager.Singleton.FindForm(_form) == null)
            {
                _form = null;
                _owner = null;
                return;
            }
            if (!_force && _owner != null && !_owner.IsMouseOver)
            {
                Hide(_form.Name);
                return;
            }
            if (!_form.Visible)
            {
                _delay -= theDelta;
                _form.Visible = _delay <= 0f;
            }
        }
    }
}
