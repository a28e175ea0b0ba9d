/*
 * Lets widgets subscribe to mouse button down, up and click, each with a key and a world position.
 * The settable Listener receives a MouseEvent and an untyped parameter.
 */
namespace Gui.Interfaces
{
    using UnityEngine;

    using Geom2d;

    public enum MouseEvent
    {
        MouseDown = 0,
        MouseUp,
        Click
    }

    public interface IMouseEventsSubscriber
    {
        MouseListener Listener  {get;set;}
        void MouseButtonDown(KeyCode theKey, Geom2d.Vector theWorldPos);
        void MouseButtonUp(KeyCode theKey, Geom2d.Vector theWorldPos);
        /// <summary>
        /// theClickCount lets one call report single and repeated clicks.
        /// </summary>
        void MouseButtonClick(KeyCode theKey, Geom2d.Vector theWorldPos, int theClickCount);
    }

    public  delegate void MouseListener         (IMouseEventsSubscriber theWidget, MouseEvent theEvent, object theParam);

    internal interface ITouchScrollWidget
    {
        void OnTouchScroll(Vector thePosDelta);
    }
}
