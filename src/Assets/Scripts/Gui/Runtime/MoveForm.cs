/*
 * Lets the user drag a form with the left mouse button: a press records the grab point, and each
 * drag moves the form by the mouse's offset from that point until release.
 */
using Geom2d;
using UnityEngine;

namespace Gui
{
    /// <summary>A form that the user drags over the screen by pressing on it and moving the mouse.</summary>
    public class MoveForm : Form
    {
        private bool _moving;
        private Vector _grab;

        public MoveForm()
        {
            // Resets only when constructing exactly a MoveForm; a subclass constructor doesn't
            // reset here.
            if (GetType() == typeof(MoveForm))
            {
                Reset();
            }
        }

        public override Widget Clone()
        {
            return new MoveForm().Copy(this);
        }

        public override void MouseButtonDown(KeyCode theKey, Vector thePos)
        {
            base.MouseButtonDown(theKey, thePos);
            // A press of any other button clears _moving, which ends a drag already in progress.
            _moving = theKey == KeyCode.Mouse0;
            _grab = thePos;
        }

        public override void MouseDrag(Vector thePos)
        {
            base.MouseDrag(thePos);
            if (_moving)
            {
                // Anchors are cleared when dragging so the form keeps the position set here.
                HorzAnchor = WidgetHorzAnchor.None;
                VertAnchor = WidgetVertAnchor.None;
                Position = Position + thePos - _grab;
            }
        }

        public override void MouseButtonUp(KeyCode theKey, Vector thePos)
        {
            base.MouseButtonUp(theKey, thePos);
            _moving = false;
        }
    }
}
