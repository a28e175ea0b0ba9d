using UnityEngine;

using Geom2d;

namespace Gui
{
    /// <summary>
    /// Gives a 3D object of the scene (an arena cell) a GUI tooltip: while the mouse is over the object's collider,
    /// the tool form ToolTipForm is shown with the text of ToolTip below (or, when there is no room, above) the
    /// part of the object between ToolTipAnchor0 and ToolTipAnchor1 (points relative to the object, e.g. its foot
    /// and a unit's head) as the camera sees it. BeforeShow may cancel the showing or choose the form, its anchors and Tag;
    /// AfterShow fills the shown form. ToolTipVisible switches the tooltip of the object on and off.
    /// </summary>
    public class ToolTipOwner : MonoBehaviour, IToolTipOwner
    {
        public delegate void BeforeShowDelegate(ToolTipOwner theOwner, ref bool theShow);
        public delegate void AfterShowDelegate(ToolTipOwner theOwner, ToolTipForm theForm);

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ToolTipOwner));

        /// <summary>The tool form to show (its alias in the form index).</summary>
        public string ToolTipForm = Gui.ToolTipForm.TypeName;

        /// <summary>Seconds the mouse must rest over the object before the tooltip appears.</summary>
        public float ToolTipDelay = 0.5f;

        /// <summary>One end of the part the tooltip is put by: a point relative to the object's position, in world axes.</summary>
        public Vector3 ToolTipAnchor0 = Vector3.zero;

        /// <summary>The other end of that part (for a unit its head), relative to the object's position.</summary>
        public Vector3 ToolTipAnchor1 = Vector3.zero;

        /// <summary>Whatever the owner's handlers pass between BeforeShow and AfterShow (the stack, the precalculated damage).</summary>
        public object Tag;

        public BeforeShowDelegate BeforeShow;
        public AfterShowDelegate AfterShow;

        /// <summary>The camera the object is seen through (Camera.main when not set).</summary>
        public Camera ToolTipCamera;

        private readonly ToolTipData _toolTip = new ToolTipData();
        private bool _toolTipVisible = true;
        private bool _mouseOver;
        private string _shownForm;

        public ToolTipData ToolTip
        {
            get { return _toolTip; }
        }

        public bool IsMouseOver
        {
            get { return _mouseOver; }
        }

        /// <summary>Whether the object shows a tooltip at all; switching it off hides the shown one.</summary>
        public bool ToolTipVisible
        {
            get { return _toolTipVisible; }
            set
            {
                if (_toolTipVisible == value)
                {
                    return;
                }
                _toolTipVisible = value;
                if (!_toolTipVisible)
                {
                    HideTooltip();
                }
                else if (_mouseOver)
                {
                    ShowTooltip();
                }
            }
        }

        /// <summary>Shows the tooltip now (after BeforeShow agrees) and lets AfterShow fill the form.</summary>
        public void ShowTooltip()
        {
            if (!_toolTipVisible || !enabled || !gameObject.activeInHierarchy)
            {
                return;
            }

            bool show = true;
            if (BeforeShow != null)
            {
                BeforeShow(this, ref show);
            }
            if (!show || string.IsNullOrEmpty(ToolTipForm))
            {
                return;
            }

            Vector pos0;
            Vector pos1;
            if (!_getScreenPoint(ToolTipAnchor0, out pos0))
            {
                return;
            }
            if (!_getScreenPoint(ToolTipAnchor1, out pos1))
            {
                pos1 = pos0;
            }

            ToolTipForm form = Gui.ToolTip.ForceShow(this, pos0, ToolTipForm, ToolTipDelay);
            if (form == null)
            {
                _log.Error("ToolTipOwner.ShowTooltip(): can't show the tool form '{0}' for '{1}'", ToolTipForm, name);
                _shownForm = null;
                return;
            }
            _shownForm = form.Name;

            // anchored to the whole part between the two anchors: below it, or above it when it does not fit below
            int left = System.Math.Min(pos0.x, pos1.x);
            int top = System.Math.Min(pos0.y, pos1.y);
            Geom2d.Rect anchor = new Geom2d.Rect(left, top, System.Math.Abs(pos1.x - pos0.x), System.Math.Abs(pos1.y - pos0.y));
            form.Show(_toolTip, anchor);

            if (AfterShow != null)
            {
                AfterShow(this, form);
            }
        }

        public void HideTooltip()
        {
            if (_shownForm != null)
            {
                string formName = _shownForm;
                _shownForm = null;
                Gui.ToolTip.Hide(formName);
            }
        }

        /// <summary>The GUI point (scaled, y down) of a point relative to the object; false when it is behind the camera.</summary>
        private bool _getScreenPoint(Vector3 theOffset, out Vector thePos)
        {
            thePos = Vector.Empty;
            Camera cam = ToolTipCamera != null ? ToolTipCamera : Camera.main;
            if (cam == null)
            {
                return false;
            }
            Vector3 screen = cam.WorldToScreenPoint(transform.position + theOffset);
            if (screen.z < 0.0f)
            {
                return false;
            }
            float scale = Manager.Singleton.ScaleFactor;
            thePos = new Vector((int)(screen.x * scale), (int)((Screen.height - screen.y) * scale));
            return true;
        }

        void OnMouseEnter()
        {
            _mouseOver = true;
            ShowTooltip();
        }

        void OnMouseExit()
        {
            _mouseOver = false;
            HideTooltip();
        }

        void OnDisable()
        {
            _mouseOver = false;
            HideTooltip();
        }

        void OnDestroy()
        {
            HideTooltip();
        }
    }
}
