using UnityEngine;
using Common.Logger;
using Logic;
using Gui;

public class SubNodeBehaviour : MonoBehaviour {
    
	private JointWidget _widget;

	private Logger _log = Logger.get(typeof(SubNodeBehaviour));


	/// <summary>
	/// Anchor widget before which subnode widgets are inserted for Z sorting.
	/// </summary>
	public static Widget SubNodesZAnchor { get; set; }
	/// <summary>
	/// Parent node
	/// </summary>
	public NodeBehaviour parent { get; set; }

	/// <summary>
	/// Subnode widget linked to this node.
	/// The parent transform of the widget must be set to game node beheviour instance .
	/// </summary>
	public JointWidget widget
	{
		get
		{
			return _widget;
		}
		set
		{
			// The old widget is always detached first, even when the same instance is set again;
			// it is then attached again below.
			if (_widget != null)
			{
				_widget.DetachSelf();
			}
			_widget = value;
			if (_widget != null)
			{
				initWidget();
			}
		}
	}

	/// <summary>
	/// Subnode info.
	/// </summary>
	public SubNodeInfo info { get; set; }
    
    public void initWidget(){
        if (widget == null)
        {
            _log.Warn("Failed to initialize subnode widget. Widget is null.");
            return;
        }

        LogicSession session = GameCore.getSession();

        if (session == null)
        {
            _log.Error("Failed to initialize subnode widget. Session is null.");
            return;
        }

        if (session.location == null || session.location.form == null)
        {
			_log.Error("Failed to initialize subnode widget. Can't reach location form.");
            return;
        }

		//Z sorting
		if (SubNodesZAnchor != null)
		{
			// All subnode widgets are inserted just before one shared anchor, so they stay in one
			// depth slot relative to the rest of the form.
			session.location.form.AddChildBefore(widget, SubNodesZAnchor);
		}
		else
		{
			_log.Warn("Subnodes Z anchor is null. Treating first adventure form child as Z anchor.");
			// Without an anchor, the widget goes in front of the current first child.
			session.location.form.AddChildBefore(widget, session.location.form.FirstChild);
		}
		// The camera and transform are set only after insertion. The early returns above leave the
		// widget with neither.
		widget.Camera = Location.instance.adventureCamera.GetComponent<Camera>();
		widget.ObjectTransform = gameObject.transform;
    }
    
}
