using System;
using System.Collections.Generic;
using UnityEngine;
using Common.Logger;
using Gui;
using Logic;
using Protocol;
using SharedTypes;

/// <summary>
/// The adventure map scene. Its object comes with the scene (LoadSceneTask loads it for SceneMode.Adventure): on
/// Awake it registers with the session and builds one node object (NodeBehaviour + BoxCollider) per node of the
/// location's map (the map has the scene's name); on Start it opens the AdventurePanel, creates the node, army
/// and pawn widgets and places the hero on his node. A click on a node asks the server to walk there
/// (tryNodeSelect -> LogicSession.tryToMoveToVertex); the server's answer walks the pawn (MoveToNodeTask ->
/// movePlayer) or puts it on a node (SetNodeTask -> setPlayerToNode). The session calls the update* methods when
/// the server changes what the map shows.
///
/// Node ids: the map and the graph use the node's uid in the location; callers pass either that uid or the
/// global node id (PlayerPersistentData.getGlobalNodeId: location id in the high bits), both are accepted.
/// </summary>
public class Location : MonoBehaviour
{
	private static readonly Logger _log = Logger.get(typeof(Location));

	/// <summary>The adventure map scene that is loaded now, or null.</summary>
	public static Location instance { get; private set; }

	#region Scene settings

	/// <summary>The camera of the map (Camera + AdventureCameraMove). When empty, the scene's camera with
	/// AdventureCameraMove (or the main camera) is taken.</summary>
	public GameObject adventureCamera;

	/// <summary>The name of the location's map (LogicSession.getLocationNodes); empty: the scene's name.</summary>
	public string locationName = string.Empty;

	/// <summary>World units per unit of the map's node coordinates.</summary>
	public float mapScale = 0.1f;

	/// <summary>Size of a node's collider on the ground.</summary>
	public float nodeSize = 2f;

	/// <summary>Distance of the army sub-nodes from their node.</summary>
	public float subNodeRadius = 1.5f;

	/// <summary>How long the pawn walks to an army before a battle.</summary>
	public float fakeMoveTime = 0.5f;

	/// <summary>How far (pixels) the mouse may move between press and release for a click.</summary>
	public float clickTolerance = 4f;

	#endregion

	#region State

	/// <summary>The AdventurePanel (it sets itself on activation).</summary>
	public AdventurePanel form { get; set; }

	public AdventureCameraMove adventureCameraMove { get; private set; }

	/// <summary>The location's id (LogicSession.locationId).</summary>
	public uint uid { get; private set; }

	public NodeContainer nodes { get; private set; }

	public AI.WorldGraph graph { get; private set; }

	/// <summary>The node where the hero is (while walking: the node he left).</summary>
	public NodeDescription currentNode { get; private set; }

	/// <summary>The pawn walks between two nodes.</summary>
	public bool isMoving { get; private set; }

	/// <summary>A walk was asked for and the server has not answered yet.</summary>
	public bool startMoving { get; private set; }

	/// <summary>Whether the player can drag the map with the mouse (the tutorial turns it off).</summary>
	public bool CanDragMap
	{
		get { return adventureCameraMove == null || adventureCameraMove.alowDragging; }
		set
		{
			if (adventureCameraMove != null)
			{
				adventureCameraMove.alowDragging = value;
			}
		}
	}

	private LogicSession _session;
	private Camera _camera;
	private Gui.Player _player;
	private readonly Dictionary<uint, NodeBehaviour> _nodeObjects = new Dictionary<uint, NodeBehaviour>();
	private readonly List<SubNodeBehaviour> _subNodes = new List<SubNodeBehaviour>();

	// walk between nodes
	private AI.WorldGraph.MultiLink _path;
	private float _moveElapsed;
	private float _moveTotal;

	// walk to an army before a battle
	private Vector3 _fakeMoveFrom;
	private Vector3 _fakeMoveTo;
	private float _fakeMoveElapsed = -1f;

	// click on the map
	private bool _mouseDown;
	private Vector3 _mouseDownPos;
	private NodeBehaviour _clickedWidgetNode;

	#endregion

	#region Player state (statics)

	/// <summary>The hero stands in a node of the loaded map.</summary>
	public static bool isPlayerInNode()
	{
		return instance != null && instance.currentNode != null && !instance.isMoving;
	}

	/// <summary>The hero walks between two nodes.</summary>
	public static bool isPlayerMoving()
	{
		return instance != null && instance.isMoving;
	}

	/// <summary>The pawn stepped out of its node to an army (a battle is being started).</summary>
	public static bool isPlayerFakeMoving()
	{
		LogicSession session = GameCore.getSession();
		return instance != null && session != null && session.fakeSubnodeIndex != -1;
	}

	/// <summary>
	/// Drops what the map scene keeps in statics (the anchors into the old AdventurePanel), when the scenes are
	/// switched (VoidSceneScript).
	/// </summary>
	public static void _UnloadStaticResources()
	{
		NodeBehaviour.nodesZAnchor = null;
		SubNodeBehaviour.SubNodesZAnchor = null;
		Gui.Player.playerZAnchor = null;
	}

	#endregion

	#region MonoBehaviour

	private void Awake()
	{
		_session = GameCore.getSession();
		if (_session == null)
		{
			_log.Error("Location: no game session.");
			return;
		}

		if (string.IsNullOrEmpty(locationName))
		{
			locationName = Application.loadedLevelName;
		}
		uid = _session.locationId >= 0 ? (uint)_session.locationId : 0;

		nodes = LogicSession.getLocationNodes(locationName);
		graph = LogicSession.getLocationWorldGraph(locationName);
		if (nodes == null || graph == null)
		{
			_log.Error("Location: no map \"{0}\".", locationName);
			return;
		}

		_initCamera();
		_session.fakeSubnodeIndex = -1;

		foreach (KeyValuePair<uint, NodeDescription> pair in nodes.Nodes)
		{
			_createNode(pair.Value);
		}

		GameObject playerObj = new GameObject("player");
		playerObj.transform.parent = transform;
		_player = playerObj.AddComponent<Gui.Player>();

		instance = this;
		_session.setLocation(this);
		_session.startBattleFailed += _onStartBattleFailed;
	}

	private void Start()
	{
		if (instance != this)
		{
			return;
		}

		Form activated = Gui.Manager.Singleton.ActivateForm(AdventurePanel.TypeName);
		if (form == null)
		{
			form = activated as AdventurePanel;
		}
		if (form == null)
		{
			_log.Error("Location: can't open {0}.", AdventurePanel.TypeName);
			return;
		}

		foreach (NodeBehaviour node in _nodeObjects.Values)
		{
			node.initWidget(form, _camera);
		}
		_player.initWidget(form, _camera);
		form.InitFriendsWidget();

		uint startNode = _session.lastNodUid;
		if (startNode == uint.MaxValue && _session.playerData != null && _session.playerData.description != null)
		{
			startNode = _session.playerData.description.currentNodeId;
		}
		if (getNodeDesc(startNode) != null)
		{
			setPlayerToNode(startNode, true);
		}

		updateNodesVisibility();
		updateNodesActivity();
		updatePathNodes();
		updateActorsStates();
		updatePlayerWidget();
		// a hero who has not done it yet starts the tutorial on the map
		TutorialManager.Singleton.Show(TutorialPart.Start);
	}

	private void Update()
	{
		if (instance != this)
		{
			return;
		}

		if (isMoving)
		{
			_moveElapsed += Time.deltaTime;
			if (_moveElapsed >= _moveTotal)
			{
				_finishMove();
			}
			else
			{
				_player.transform.position = _getPathPosition(_moveElapsed / _moveTotal);
			}
		}
		else if (startMoving && !_session.waitingForMoveResult && !_session.hasTaskOfType<MoveToNodeTask>(false)
			&& !_session.hasTaskOfType<SetNodeTask>(false))
		{
			// the server refused the walk (moveOnGraphError)
			startMoving = false;
			_updateAllNodeWidgets();
		}

		if (_fakeMoveElapsed >= 0f)
		{
			_fakeMoveElapsed += Time.deltaTime;
			float t = fakeMoveTime > 0f ? Mathf.Clamp01(_fakeMoveElapsed / fakeMoveTime) : 1f;
			_player.transform.position = Vector3.Lerp(_fakeMoveFrom, _fakeMoveTo, t);
			if (t >= 1f)
			{
				_fakeMoveElapsed = -1f;
			}
		}

		_checkNodeClick();
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
		if (_session == null)
		{
			return;
		}
		_session.startBattleFailed -= _onStartBattleFailed;
		_session.fakeSubnodeIndex = -1;
		if (_session.location == this)
		{
			_session.setLocation(null);
		}
		if (form != null)
		{
			AdventurePanel oldForm = form;
			form = null;
			Gui.Manager.Singleton.DeactivateForm(oldForm);
		}
	}

	#endregion

	#region Nodes

	/// <summary>The node's uid in this location, for a uid or a global node id of this location.</summary>
	private uint _toLocalId(uint nodeId)
	{
		if (nodeId == uint.MaxValue)
		{
			return nodeId;
		}
		uint locationId = PlayerPersistentData.getLocationId(nodeId);
		if (locationId != 0 && locationId != uid)
		{
			return uint.MaxValue;
		}
		return PlayerPersistentData.getNodeId(nodeId);
	}

	private uint _toGlobalId(uint nodeId)
	{
		return PlayerPersistentData.getGlobalNodeId(uid, _toLocalId(nodeId));
	}

	private Vector3 _getNodePosition(NodeDescription node)
	{
		return new Vector3(node.x * mapScale, 0f, -node.y * mapScale);
	}

	private void _createNode(NodeDescription node)
	{
		if (node == null)
		{
			return;
		}
		GameObject obj = new GameObject("node_" + node.uid);
		obj.transform.parent = transform;
		obj.transform.position = _getNodePosition(node);
		BoxCollider box = obj.AddComponent<BoxCollider>();
		box.size = new Vector3(nodeSize, nodeSize * 0.5f, nodeSize);
		NodeBehaviour behaviour = obj.AddComponent<NodeBehaviour>();
		behaviour.init(node);
		_nodeObjects[node.uid] = behaviour;
	}

	private void _initCamera()
	{
		if (adventureCamera == null)
		{
			AdventureCameraMove move = FindObjectOfType(typeof(AdventureCameraMove)) as AdventureCameraMove;
			if (move != null)
			{
				adventureCamera = move.gameObject;
			}
			else if (Camera.main != null)
			{
				adventureCamera = Camera.main.gameObject;
			}
		}
		if (adventureCamera == null)
		{
			_log.Error("Location: no adventure camera.");
			return;
		}
		_camera = adventureCamera.GetComponent<Camera>();
		adventureCameraMove = adventureCamera.GetComponent<AdventureCameraMove>();
	}

	/// <summary>The node's description, for its uid or global id; null if the node is not on this map.</summary>
	public NodeDescription getNodeDesc(uint nodeId)
	{
		if (nodes == null)
		{
			return null;
		}
		uint localId = _toLocalId(nodeId);
		return localId == uint.MaxValue ? null : nodes.getNodeInfo(localId);
	}

	/// <summary>The node's object in the scene, for its uid or global id.</summary>
	public NodeBehaviour getNodeGameObject(uint nodeId)
	{
		NodeBehaviour res;
		return _nodeObjects.TryGetValue(_toLocalId(nodeId), out res) ? res : null;
	}

	/// <summary>Why the node is locked (NodeActivityFlags), for its uid or global id; null if it is open.</summary>
	public CFlags getNodeDisabledState(uint nodeId)
	{
		if (_session == null || _session.playerData == null)
		{
			return null;
		}
		uint localId = _toLocalId(nodeId);
		if (localId == uint.MaxValue)
		{
			return null;
		}
		CFlags flags = _session.playerData.getNodeLockFlags(PlayerPersistentData.getGlobalNodeId(uid, localId));
		return (flags != null && flags.Flags != 0) ? flags : null;
	}

	/// <summary>Asks the server to walk the hero to the node (uid or global id); a locked node says why.</summary>
	public bool tryNodeSelect(uint nodeId)
	{
		return tryNodeSelect(nodeId, true);
	}

	/// <summary>
	/// Asks the server to walk the hero to the node (uid or global id). showLockMessage: a locked node shows
	/// why it is locked (and how to unlock it) instead of asking.
	/// </summary>
	public bool tryNodeSelect(uint nodeId, bool showLockMessage)
	{
		NodeDescription node = getNodeDesc(nodeId);
		if (node == null || _session == null)
		{
			_log.Warn("tryNodeSelect: node {0} is not on map \"{1}\".", nodeId, locationName);
			return false;
		}
		if (currentNode != null && currentNode.uid == node.uid && !isMoving)
		{
			return true;
		}
		if (_session.isInterfaceLocked || _session.waitingForTradeOperationResult || isMoving || startMoving)
		{
			return false;
		}

		CFlags flags = getNodeDisabledState(node.uid);
		if (flags != null)
		{
			if (showLockMessage)
			{
				_showNodeLockedMessage(node, flags);
			}
			return false;
		}

		if (currentNode != null && graph.makePath(currentNode.uid, node.uid, this) == null)
		{
			_log.Warn("tryNodeSelect: no path from node {0} to node {1}.", currentNode.uid, node.uid);
			return false;
		}

		startMoving = true;
		_session.tryToMoveToVertex(node.uid);
		_updateAllNodeWidgets();
		if (form != null)
		{
			form.updateWidgetsStates();
		}
		return true;
	}

	private void _showNodeLockedMessage(NodeDescription node, CFlags flags)
	{
		ActivityInfo info = node.activityInfo ?? new ActivityInfo();
		uint globalNodeId = PlayerPersistentData.getGlobalNodeId(uid, node.uid);
		InfoMessageTask task;
		if (flags.Is(NodeActivityFlags.LOCK_BY_FRIENDS) || flags.Is(NodeActivityFlags.LOCK_CAN_BUY_UNLOCK))
		{
			task = new InfoMessageTask(InfoMessageForm.DialogMode.CustomButtons, InfoMessageForm.BackType.Princess,
				(InfoMessageForm.OnButtonClicked)null,
				(InfoMessageForm.onCreateCustomButtonsPanel)(parent => UnlockNodeButtons.create(parent, globalNodeId, info)));
			task.setText("MT_NodeLockedByFriends", node.label, info.friendsCount);
		}
		else
		{
			task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
			task.setText("MT_NodeLockedByLevel", node.label, info.minLevel);
		}
		task.setTitle("MT_NodeLockedTitle");
		_session.addTask(task);
	}

	/// <summary>
	/// Puts the hero in the node (uid or global id) at once, ending any walk; moveCamera centres the map on it
	/// (the first placement always does).
	/// </summary>
	public void setPlayerToNode(uint nodeId, bool moveCamera)
	{
		NodeDescription node = getNodeDesc(nodeId);
		if (node == null)
		{
			_log.Error("setPlayerToNode: node {0} is not on map \"{1}\".", nodeId, locationName);
			return;
		}

		bool changed = isMoving || currentNode == null || currentNode.uid != node.uid;
		bool firstPlacement = currentNode == null;

		isMoving = false;
		startMoving = false;
		_path = null;
		currentNode = node;
		Vector3 position = _getNodePosition(node);
		// the pawn that stepped out to an army of this node stays there until the battle starts or fails
		bool keepFakeMove = _session.fakeSubnodeIndex != -1 && !changed;
		if (!keepFakeMove)
		{
			_session.fakeSubnodeIndex = -1;
			_fakeMoveElapsed = -1f;
			if (_player != null)
			{
				_player.transform.position = position;
			}
		}
		if ((moveCamera || firstPlacement) && adventureCameraMove != null)
		{
			adventureCameraMove.moveTo(position);
		}

		updatePathNodes();
		updatePlayerWidget();
		_updateAllNodeWidgets();
		updateActorsStates();
		if (form != null)
		{
			form.updateWidgetsStates();
		}

		if (changed)
		{
			_session.raiseNodeReachedEvent(node);
		}
		_session.updateGuiState();
	}

	/// <summary>
	/// Walks the pawn from startNodeId to destNodeId over totalMoveTime seconds, consumedMoveTime of which have
	/// passed already (a walk restored after reconnecting has isPathRestore).
	/// </summary>
	public void movePlayer(uint startNodeId, uint destNodeId, float consumedMoveTime, bool isPathRestore, float totalMoveTime)
	{
		NodeDescription start = getNodeDesc(startNodeId);
		NodeDescription dest = getNodeDesc(destNodeId);
		startMoving = false;
		if (start == null || dest == null)
		{
			_log.Error("movePlayer: nodes {0} -> {1} are not on map \"{2}\".", startNodeId, destNodeId, locationName);
			return;
		}

		AI.WorldGraph.MultiLink path = start.uid == dest.uid ? null : graph.makePath(start.uid, dest.uid, this);
		if (path == null || totalMoveTime <= 0f || consumedMoveTime >= totalMoveTime)
		{
			if (path == null && start.uid != dest.uid)
			{
				_log.Error("movePlayer: no path from node {0} to node {1}.", start.uid, dest.uid);
			}
			setPlayerToNode(dest.uid, false);
			return;
		}

		if (isPathRestore)
		{
			_log.Debug("movePlayer: restored walk {0} -> {1}, {2} of {3} s passed", start.uid, dest.uid, consumedMoveTime, totalMoveTime);
		}

		currentNode = start;
		_session.fakeSubnodeIndex = -1;
		_fakeMoveElapsed = -1f;
		_path = path;
		_moveElapsed = Mathf.Max(0f, consumedMoveTime);
		_moveTotal = totalMoveTime;
		isMoving = true;
		if (_player != null)
		{
			_player.transform.position = _getPathPosition(_moveElapsed / _moveTotal);
		}

		updatePathNodes();
		updatePlayerWidget();
		_updateAllNodeWidgets();
		if (form != null)
		{
			form.updateWidgetsStates();
		}
		_session.updateGuiState();
	}

	private void _finishMove()
	{
		uint dest = _path != null ? _path.endNodeId : (currentNode != null ? currentNode.uid : uint.MaxValue);
		setPlayerToNode(dest, false);
	}

	/// <summary>The point of the walked path at the given part (0..1) of its length.</summary>
	private Vector3 _getPathPosition(float part)
	{
		if (_path == null || _path.links.Count == 0)
		{
			return currentNode != null ? _getNodePosition(currentNode) : Vector3.zero;
		}
		float total = 0f;
		foreach (AI.WorldGraph.Link link in _path.links)
		{
			total += link.length;
		}
		float left = Mathf.Clamp01(part) * total;
		foreach (AI.WorldGraph.Link link in _path.links)
		{
			NodeDescription from = nodes.getNodeInfo(link.from);
			NodeDescription to = nodes.getNodeInfo(link.to);
			if (from == null || to == null)
			{
				continue;
			}
			if (left <= link.length || link == _path.links[_path.links.Count - 1])
			{
				float t = link.length > 0f ? Mathf.Clamp01(left / link.length) : 1f;
				return Vector3.Lerp(_getNodePosition(from), _getNodePosition(to), t);
			}
			left -= link.length;
		}
		return _getNodePosition(nodes.getNodeInfo(_path.endNodeId) ?? currentNode);
	}

	/// <summary>
	/// A click on the map (not a drag) selects the node under the mouse: the node whose widget was clicked, or the
	/// node whose collider is under the mouse on the bare map.
	/// </summary>
	private void _checkNodeClick()
	{
		if (_camera == null || form == null)
		{
			return;
		}
		if (Input.GetMouseButtonDown(0))
		{
			_clickedWidgetNode = null;
			_mouseDown = _isMapUnderMouse(out _clickedWidgetNode);
			_mouseDownPos = Input.mousePosition;
			return;
		}
		if (!_mouseDown || !Input.GetMouseButtonUp(0))
		{
			return;
		}
		_mouseDown = false;
		if ((Input.mousePosition - _mouseDownPos).magnitude > clickTolerance)
		{
			return;
		}

		if (_clickedWidgetNode != null)
		{
			tryNodeSelect(_clickedWidgetNode.uid, true);
			return;
		}
		foreach (RaycastHit hit in Physics.RaycastAll(_camera.ScreenPointToRay(Input.mousePosition)))
		{
			NodeBehaviour node = hit.collider != null ? hit.collider.GetComponent<NodeBehaviour>() : null;
			if (node != null && node.isVisible)
			{
				tryNodeSelect(node.uid, true);
				return;
			}
		}
	}

	/// <summary>
	/// The mouse is over the map itself, or over a node's widget (then widgetNode is that node), and not over a
	/// button or another form.
	/// </summary>
	private bool _isMapUnderMouse(out NodeBehaviour widgetNode)
	{
		widgetNode = null;
		Widget over = Gui.Manager.Singleton.OverWidget;
		if (over == null || over == form)
		{
			return true;
		}
		if (over is ButtonWidget)
		{
			return false;
		}
		for (Widget w = over; w != null; w = w.Parent)
		{
			if (w is MapNodeWiget)
			{
				foreach (NodeBehaviour node in _nodeObjects.Values)
				{
					if (node.widget == w)
					{
						widgetNode = node;
						return node.isVisible;
					}
				}
				return false;
			}
		}
		return false;
	}

	#endregion

	#region Sub-nodes (armies)

	/// <summary>The sub-nodes that match the predicate (all of them for null).</summary>
	public SubNodeBehaviour[] getSubNodes(Predicate<SubNodeBehaviour> pred)
	{
		_subNodes.RemoveAll(s => s == null);
		return (pred == null ? _subNodes : _subNodes.FindAll(pred)).ToArray();
	}

	/// <summary>Rebuilds the armies around the nodes from the session's armies.</summary>
	public void updateSubNodesStates()
	{
		if (_session == null || _session.playerData == null)
		{
			return;
		}
		updateSubNodesStates(_session.playerData.activeArmies, _session.playerData.dungeonArmies);
	}

	/// <summary>Rebuilds the armies around the nodes: one sub-node with an ArmyNodeWidget per army of this map.</summary>
	public void updateSubNodesStates(List<NodeArmyDescription> normalArmies, List<NodeArmyDescription> dungeonArmies)
	{
		foreach (SubNodeBehaviour subNode in _subNodes)
		{
			if (subNode != null)
			{
				subNode.widget = null;
				Destroy(subNode.gameObject);
			}
		}
		_subNodes.Clear();

		if (form == null)
		{
			return;
		}
		_addSubNodes(normalArmies, false);
		_addSubNodes(dungeonArmies, true);
		updateSubNodesGuiState();
	}

	private void _addSubNodes(List<NodeArmyDescription> armies, bool isDungeon)
	{
		if (armies == null)
		{
			return;
		}
		foreach (NodeArmyDescription army in armies)
		{
			if (army == null || army.army == null)
			{
				continue;
			}
			NodeBehaviour parent = getNodeGameObject(army.nodeId);
			if (parent == null || !parent.isVisible)
			{
				continue;
			}

			ArmyNodeWidget.ArmyData data = new ArmyNodeWidget.ArmyData(army);
			if (data.armyType == ArmyNodeWidget.ArmyData.ArmyType.Invalid
				|| (isDungeon != (data.armyType == ArmyNodeWidget.ArmyData.ArmyType.Dungeon)))
			{
				continue;
			}

			int index = data.subNodeIndex;
			GameObject obj = new GameObject("subnode_" + parent.uid + "_" + army.army.armyId);
			obj.transform.parent = parent.transform;
			// the slots go round the node from below it: the node's Shop button, at its upper right, stays uncovered
			float angle = -(index + 1) * Mathf.PI / 3f;
			obj.transform.position = parent.transform.position
				+ new Vector3(Mathf.Cos(angle) * subNodeRadius, 0f, Mathf.Sin(angle) * subNodeRadius);

			SubNodeBehaviour subNode = obj.AddComponent<SubNodeBehaviour>();
			subNode.parent = parent;
			subNode.info = new SubNodeInfo(parent.uid, index, army, isDungeon);
			subNode.widget = new ArmyNodeWidget(data);
			_subNodes.Add(subNode);
		}
	}

	/// <summary>Refreshes the buttons of the army widgets (they are off while a battle is being started).</summary>
	public void updateSubNodesGuiState()
	{
		foreach (SubNodeBehaviour subNode in getSubNodes(null))
		{
			ArmyNodeWidget widget = subNode.widget as ArmyNodeWidget;
			if (widget != null)
			{
				widget.updateButtonState();
			}
		}
		_updateAllNodeWidgets();
	}

	/// <summary>
	/// Starts the battle with the army of the hero's node that has the session id sessId: the pawn walks to the
	/// army (fake move) and the server is asked to start the battle.
	/// </summary>
	public void moveToSubnode(uint sessId, bool isDungeon, bool tryUsePowerRune)
	{
		if (_session == null || currentNode == null || isMoving)
		{
			return;
		}

		SubNodeBehaviour[] found = getSubNodes(s => s.info != null && s.info.army != null
			&& s.info.army.army.armySessionId == sessId && s.info.isDungeon == isDungeon
			&& s.info.nodeId == currentNode.uid);
		if (found.Length > 0 && _player != null)
		{
			_session.fakeSubnodeIndex = found[0].info.index;
			_fakeMoveFrom = _player.transform.position;
			_fakeMoveTo = found[0].transform.position;
			_fakeMoveElapsed = 0f;
		}
		else
		{
			_log.Warn("moveToSubnode: army session {0} is not in node {1}.", sessId, currentNode.uid);
		}
		updatePlayerWidget();
		_updateAllNodeWidgets();

		string strData = sessId + ":" + (isDungeon ? 1 : 0) + ":" + (tryUsePowerRune ? 1 : 0);
		_session.sendMessage((int)MESSAGES.NODE_INTERACTION, ObjectId.getObjectIdByMobUid(currentNode.uid), strData,
			(int)AI.RAILocation.InteractionMode.StartBattle);
		_session.setWaitingForStartBattle(LogicSession.WaitBattleState.WAIT_PVE);
	}

	private void _onStartBattleFailed(ZENRAVIAClient.UnityClient.BattleStartErrorCodes errorCode)
	{
		if (_session.fakeSubnodeIndex == -1)
		{
			return;
		}
		_session.fakeSubnodeIndex = -1;
		_fakeMoveElapsed = -1f;
		if (_player != null && currentNode != null)
		{
			_player.transform.position = _getNodePosition(currentNode);
		}
		updatePlayerWidget();
		_updateAllNodeWidgets();
	}

	#endregion

	#region Updates from the session

	/// <summary>Shows the pawn widget while the hero is out of a node, and the pawn in the node's widget.</summary>
	public void updatePlayerWidget()
	{
		if (_player != null)
		{
			_player.updateWidget();
		}
		if (currentNode != null)
		{
			NodeBehaviour node = getNodeGameObject(currentNode.uid);
			if (node != null)
			{
				node.UpdateNodeWidget();
			}
		}
	}

	/// <summary>Shows the nodes the hero sees (PlayerPersistentData.isNodeVisible; his own node always).</summary>
	public void updateNodesVisibility()
	{
		foreach (NodeBehaviour node in _nodeObjects.Values)
		{
			bool own = currentNode != null && currentNode.uid == node.uid;
			node.setVisible(own || _session.playerData.isNodeVisible(_toGlobalId(node.uid)));
		}
		updateSubNodesStates();
	}

	/// <summary>Marks the locked nodes (getNodeDisabledState).</summary>
	public void updateNodesActivity()
	{
		foreach (NodeBehaviour node in _nodeObjects.Values)
		{
			node.setLocked(getNodeDisabledState(node.uid) != null);
		}
	}

	/// <summary>Marks the nodes of the path the hero walks now.</summary>
	public void updatePathNodes()
	{
		HashSet<uint> onPath = new HashSet<uint>();
		if (isMoving && _path != null)
		{
			onPath.UnionWith(_path.nodes);
		}
		foreach (NodeBehaviour node in _nodeObjects.Values)
		{
			node.isOnPath = onPath.Contains(node.uid);
		}
	}

	/// <summary>The valor medal of a node (global id) changed.</summary>
	public void updateNodeMedalState(uint globalNodeId)
	{
		NodeBehaviour node = getNodeGameObject(globalNodeId);
		if (node != null)
		{
			node.UpdateNodeWidget();
		}
	}

	/// <summary>The node shops of the location changed.</summary>
	public void updateNodeShopInfo()
	{
		_updateAllNodeWidgets();
	}

	/// <summary>The hero changed (level, army): the node locks, the army levels and the pawn.</summary>
	public void updateHeroDescription()
	{
		updateNodesActivity();
		foreach (SubNodeBehaviour subNode in getSubNodes(null))
		{
			ArmyNodeWidget widget = subNode.widget as ArmyNodeWidget;
			if (widget != null)
			{
				widget.update();
			}
		}
		updatePlayerWidget();
		// the server's answer to the settings' friendship requests switch (it carries autoRejectFrienshipRequests):
		// the switch shows what the server does
		GameSettings.SetBoolOption(GameSettings.Options.FRIEND_REQUEST, _session.playerData.description.autoRejectFrienshipRequests);
		if (form != null)
		{
			form.setEnabledAutoRejectCB(true);
		}
	}

	/// <summary>The quests changed: the quest button, the actors and the quest armies.</summary>
	public void updateQuestsInfo(bool bActive)
	{
		if (form != null)
		{
			form.updateQuestsInfo(bActive);
		}
		updateActorsStates();
		updateSubNodesStates();
	}

	/// <summary>
	/// Fills the actors panel: the actors of the hero's node, and the actors of the other visible nodes that offer
	/// a quest or wait for one to be handed in (ActorLogicState from the server).
	/// </summary>
	public void updateActorsStates()
	{
		if (form == null || form.actorsPanel == null || _session == null || _session.playerData == null)
		{
			return;
		}

		List<ActorWidget.Data> actors = new List<ActorWidget.Data>();
		HashSet<uint> added = new HashSet<uint>();
		foreach (NodeBehaviour nodeObj in _nodeObjects.Values)
		{
			NodeDescription node = nodeObj.node;
			if (node == null || node.actors == null)
			{
				continue;
			}
			bool own = currentNode != null && currentNode.uid == node.uid;
			if (!own && !nodeObj.isVisible)
			{
				continue;
			}
			foreach (uint actorUid in node.actors)
			{
				if (added.Contains(actorUid))
				{
					continue;
				}
				ActorWidget.Data data = _makeActorData(actorUid, node.uid);
				if (data == null)
				{
					continue;
				}
				if (own || data.questState == ActorWidget.Data.QuestState.New
					|| data.questState == ActorWidget.Data.QuestState.Completed)
				{
					actors.Add(data);
					added.Add(actorUid);
				}
			}
		}
		form.actorsPanel.setActors(actors);
	}

	/// <summary>The actor's panel data from its state; null for an inactive actor.</summary>
	private ActorWidget.Data _makeActorData(uint actorUid, uint nodeId)
	{
		ActorLogicState state = _session.playerData.getActorState(actorUid);
		ActorWidget.Data data = new ActorWidget.Data();
		data.actorUid = actorUid;
		data.nodeId = nodeId;
		data.questType = ActorWidget.Data.QuestType.Normal;
		data.questState = ActorWidget.Data.QuestState.Normal;
		data.questDifficulty = CQuest.DifficultyType.Normal;
		if (state == null)
		{
			return data;
		}

		switch (state.state)
		{
			case eSpecificLogicState.MobInactive:
			case eSpecificLogicState.ErrorState:
				return null;
			case eSpecificLogicState.MobQuestOffering:
				data.questState = ActorWidget.Data.QuestState.New;
				break;
			case eSpecificLogicState.MobQuestOfferingHard:
				data.questState = ActorWidget.Data.QuestState.New;
				data.questDifficulty = CQuest.DifficultyType.Hard;
				break;
			case eSpecificLogicState.MobQuestOfferingEasy:
				data.questState = ActorWidget.Data.QuestState.New;
				data.questDifficulty = CQuest.DifficultyType.Easy;
				break;
			case eSpecificLogicState.MobQuestCurrent:
			case eSpecificLogicState.MobQuestCurrentPassive:
				data.questState = ActorWidget.Data.QuestState.InProgress;
				break;
			case eSpecificLogicState.MobDailyCooldown:
				data.questType = ActorWidget.Data.QuestType.Dialy;
				break;
		}

		switch (state.operateImportantQuest)
		{
			case eImportantQuestState.QuestBegin:
				data.questType = ActorWidget.Data.QuestType.Story;
				break;
			case eImportantQuestState.QuestChangeOrEnd:
				data.questType = ActorWidget.Data.QuestType.Story;
				data.questState = ActorWidget.Data.QuestState.Completed;
				break;
			case eImportantQuestState.QuestCurrentPassive:
				data.questType = ActorWidget.Data.QuestType.Story;
				break;
		}
		return data;
	}

	private void _updateAllNodeWidgets()
	{
		foreach (NodeBehaviour node in _nodeObjects.Values)
		{
			node.UpdateNodeWidget();
		}
	}

	#endregion
}
