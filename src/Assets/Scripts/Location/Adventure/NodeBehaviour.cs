using UnityEngine;
using Common.Logger;
using Logic;
using Gui;

/// <summary>
/// A node of the adventure map in the scene (Location builds one per node of the location's map): its object
/// stands at the node's place, its collider takes the clicks that select the node, and its MapNodeWiget lives on
/// the AdventurePanel and follows the node on screen (as SubNodeBehaviour does for the armies of a node).
/// </summary>
public class NodeBehaviour : MonoBehaviour
{
	private static readonly Logger _log = Logger.get(typeof(NodeBehaviour));

	/// <summary>
	/// Anchor widget of the AdventurePanel before which the node widgets are inserted (Z sorting).
	/// </summary>
	public static Widget nodesZAnchor { get; set; }

	private MapNodeWiget _widget;

	/// <summary>The node's description from the location's map.</summary>
	public NodeDescription node { get; private set; }

	/// <summary>The node's uid in its location.</summary>
	public uint uid
	{
		get { return node != null ? node.uid : uint.MaxValue; }
	}

	/// <summary>The node's widget on the AdventurePanel.</summary>
	public MapNodeWiget widget
	{
		get { return _widget; }
	}

	/// <summary>The hero sees the node (fog of war); a hidden node shows no widget and takes no clicks.</summary>
	public bool isVisible { get; private set; }

	/// <summary>The node is locked (Location.getNodeDisabledState).</summary>
	public bool isLocked { get; private set; }

	/// <summary>The node lies on the path that the hero walks now.</summary>
	public bool isOnPath { get; set; }

	public void init(NodeDescription nodeDescription)
	{
		node = nodeDescription;
		isVisible = true;
		gameObject.name = "node_" + nodeDescription.uid;
	}

	/// <summary>Creates the node's widget on the location's form.</summary>
	public void initWidget(AdventurePanel form, Camera camera)
	{
		if (form == null || node == null)
		{
			_log.Error("Failed to initialize node widget: no form or node.");
			return;
		}
		if (_widget != null)
		{
			_widget.DetachSelf();
		}

		_widget = Gui.Factory.Singleton.CreateWidget(MapNodeWiget.TypeName) as MapNodeWiget;
		if (_widget == null)
		{
			_log.Error("Failed to create the widget of node {0}.", node.uid);
			return;
		}
		_widget.Name = "map_node_" + node.uid;

		//Z sorting
		if (nodesZAnchor != null && nodesZAnchor.Parent == form)
		{
			form.AddChildBefore(_widget, nodesZAnchor);
		}
		else
		{
			form.AddChildBefore(_widget, form.FirstChild);
		}
		_widget.Camera = camera;
		_widget.ObjectTransform = transform;
		_widget.init(node);
		UpdateNodeWidget();
	}

	/// <summary>Sets whether the hero sees the node.</summary>
	public void setVisible(bool visible)
	{
		isVisible = visible;
		Collider nodeCollider = GetComponent<Collider>();
		if (nodeCollider != null)
		{
			nodeCollider.enabled = visible;
		}
		UpdateNodeWidget();
	}

	/// <summary>Sets whether the node is locked.</summary>
	public void setLocked(bool locked)
	{
		isLocked = locked;
		UpdateNodeWidget();
	}

	/// <summary>Refreshes the node's widget: player in the node, lock, valor medal, shop, friends.</summary>
	public void UpdateNodeWidget()
	{
		if (_widget == null)
		{
			return;
		}
		_widget.Visible = isVisible;
		_widget.isLocked = isLocked;
		if (isVisible)
		{
			_widget.UpdateNodeWidget();
		}
	}

	private void OnDestroy()
	{
		if (_widget != null)
		{
			_widget.DetachSelf();
			_widget = null;
		}
	}
}
