/*
 * Marker for one node on a location map, showing the node name, whether the player is there, valor
 * medal progress, a node shop button and up to three online friends at the node. init binds a
 * NodeDescription and computes the global node id and the player's client id. UpdateNodeWidget and
 * updateFriends read both values, so init must run first. OnAddedToParent hooks both buttons to
 * OnButtonEvent and subscribes to friends-cache updates, and OnRemovedFromParent removes only the
 * friends subscription. UpdateNodeWidget recomputes every visibility from the current Location
 * state and session.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Gui
{

public class MapNodeWiget : JointWidget
{
	private static Common.Logger.Logger	_log = Common.Logger.Logger.get(typeof(MapNodeWiget));
	public const string TypeName = "MapNodeWiget";
	
	[ BindWidget("node_name")] 			private RichTextWidget 	_node_name;
	[ BindWidget("node_mode")] 			private Widget 			_node_mode;
										
	[ BindWidget("info_mode")] 			private Widget 			_info_mode;
	[ BindWidget("node_friends")] 		private Widget 			_node_friends;
	[ BindWidget("node_info_medal")] 	private ImageWidget 	_node_info_medal;
	[ BindWidget("valor_medal_progress")] 	private ProgressWidget 	_valor_medal_progress;
										
										
	[ BindWidget("node_shop_button")] 	private ButtonWidget 	_node_shop_button;
	[ BindWidget("node_info_button")] 	private ButtonWidget 	_node_info_button;
	[ BindWidget("player_pawn")] 		private PlayerPawnWidget _player_pawn;
	
	
	private bool 					_isLocked;
	private Logic.NodeDescription 	_node;
	private int						_playerClientId;
	/// <summary>
	/// Stays uint.MaxValue until init derives it from the location uid and the node uid.
	/// </summary>
	private uint					_globalNodeId 	 = uint.MaxValue;
	private Logic.LogicSession _session = GameCore.getSession();
	
	
	public MapNodeWiget()
	{
		if(this.GetType() == typeof(MapNodeWiget))
			Reset();
	}
	
	public bool isLocked { get { return _isLocked; } set { _isLocked = value; } }
	
    public ButtonWidget getNodeShopButton() { return _node_shop_button; }
	
	public override string GetTypeName()
	{
		return TypeName;
	}
	
	public void UpdateNodeWidget()
	{
		#region node_mode
		
		if (_session == null || Location.instance == null) { return; }
		// The player counts as in this node only when Location reports being in a node and the
		// current node's uid equals this node's uid.
		bool playerInNode = Location.isPlayerInNode() && Location.instance.currentNode != null && Location.instance.currentNode.uid == _node.uid;
		bool npcAppear	  = Location.isPlayerMoving();
		bool freezMove	  = Location.isPlayerFakeMoving();
		
		_node_mode.Visible	= playerInNode;
		
		// The info panel shows only when the node is unlocked and the player is neither here,
		// moving nor fake-moving.
		_info_mode.Visible =
			!isLocked 
			&& !playerInNode 
			&& !npcAppear 
			&& !freezMove;
		
		_player_pawn.Visible = playerInNode && !freezMove;
		
		_updateValorMedal(playerInNode);
		#endregion node_mode
		
		#region node_shop_button
		List<SharedTypes.NodeShopItemDescription> nodeShop = _session.playerData.getNodeShop(_globalNodeId);
		bool hasNodeShop = nodeShop != null && 0 < nodeShop.Count;
		
		// Enabled only when the node shop has at least one item and no battle start is pending.
		_node_shop_button.Enabled		 = hasNodeShop && !_session.waitingForStartBattle;
		
		#endregion node_shop_button
		
		updateFriends();

		#region
		_updateTooltip();
		#endregion
	}
	
	private void _updateValorMedal(bool _playerInNode)
	{
		if( _node == null )
		{
			_log.Warn("_updateValorMedal: Current node is null");
			return;
		}
		if( _session == null ) { return; }
		
		// Get victories information
		var valorVictoriesInfo = _session.playerData.getValorNodeVictoriesInfo(Location.instance.uid, _node.uid);
		// When the player is here the progress bar shows; otherwise the medal icon shows. Both are
		// hidden when there is no victories info.
		_valor_medal_progress.Visible = _playerInNode && valorVictoriesInfo != null;
		_node_info_medal.Visible =!_playerInNode && valorVictoriesInfo != null;
		if (valorVictoriesInfo == null) { return; }
		
		bool isValor = _session.playerData.isValorNode(Location.instance.uid, _node.uid);
		
		// A valor node, or count equal to limit, gives a full bar of 1.0. Otherwise, for example,
		// count 2 and limit 5 give 0.4.
		float progress = 1.0f;
		if (!isValor && valorVictoriesInfo.count !=valorVictoriesInfo.limit ) {
			progress = (float) valorVictoriesInfo.count / (float)valorVictoriesInfo.limit;
		}
		
		// Set progress and icon
		_valor_medal_progress.Value = progress;
		// Frame 0 is the valor icon, frame 1 the in-progress icon.
		_node_info_medal.ImageFrame = isValor ? (uint)0 : (uint)1;
	}
	
	public void init(Logic.NodeDescription node)
	{
		_node = node;
		// On a null node, init stops before touching ids or widgets, so _globalNodeId keeps its
		// previous value.
		if( _node == null )
		{
			return;
		}
		
		_globalNodeId = Logic.PlayerPersistentData.getGlobalNodeId(Location.instance.uid, _node.uid);
		
		if (_session != null && _session.playerData != null && _session.playerData.description != null)
			_playerClientId = _session.playerData.description.clientId;
		
		_node_name.Format(_node.label);
		
		#region PlayerPawn
		_player_pawn.init();
		#endregion PlayerPawn
	}
	
	public override void OnAddedToParent()
    {
        base.OnAddedToParent();
		_node_shop_button.Listener += OnButtonEvent;
		_node_info_button.Listener += OnButtonEvent;

		FriendsBarCache friendsBarCache = GameCore.getFriendsBarCache();
		if(null!=friendsBarCache)
		{
			friendsBarCache.SubscribeOnFriendsInfoUpdated(onFriendsInfoUpdated);
		}
    }
	
	public override void OnRemovedFromParent()
	{
		base.OnRemovedFromParent();

		FriendsBarCache friendsBarCache = GameCore.getFriendsBarCache();
		if(null!=friendsBarCache)
		{
			friendsBarCache.UnsubscribeOnFriendsInfoUpdated(onFriendsInfoUpdated);
		}
	}
	
	public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
	{
		if (theEvent == ButtonEvent.Click)
		{
				 // Both buttons open the node shop through the location form.
				 if (theButton == _node_shop_button ) { Location.instance.form.onNodeShopButtonClick(_node); }
			else if( theButton == _node_info_button ) { Location.instance.form.onNodeShopButtonClick(_node); }
		}
		else if (theEvent == ButtonEvent.MouseEnter)
		{
			_updateTooltip();
		}
	}
	
	private void _updateTooltip()
	{
		_node_shop_button.ToolTip.TextId = GameCore.isDontNeedShowHotkey ? "SB_Shop_Tooltip_Tablets" : "SB_Shop_Tooltip";
	}

	public void onFriendsInfoUpdated(FriendsBarCache sender)
	{
		updateFriends();
	}
	
	public void updateFriends()
	{
		FriendsBarCache friendsBarCache = GameCore.getFriendsBarCache();
		// Syncs the child widgets with the online friends at this node. Existing matches are kept
		// and entries are removed from the returned list as they are matched. Stale children are
		// dropped, new ones are added up to three, and the row is centered.
		List<Protocol.SimpleHeroDescription> onlineNodeFriends = friendsBarCache.getOnlineNodeFriends(_globalNodeId, _playerClientId);
		
		// no friends - hide 
		if (onlineNodeFriends == null || onlineNodeFriends.Count == 0)
		{
			_node_friends.RemoveAllChilds();
			_node_friends.Visible= false;
			return;
		}
		
		_node_friends.Visible= true;
		
		// remove FriendInfoWidget-s that are no longer in _onlineNodeFriends list
		LinkedListNode<Widget> node = _node_friends.FirstChild;
		while(node != null)
		{
			FriendInfoWidget friendWidget = node.Value as FriendInfoWidget;
			bool match = false;
			if(friendWidget != null)
			{
				foreach(var desc in onlineNodeFriends)
				{
					if (friendWidget.clientId == desc.clientId)
					{
						// remove matched friends from BufList - they are already in the friend list
						onlineNodeFriends.Remove(desc);
						match = true;
						break;
					}
				}
			}
			if (!match)
			{
				// Next is read before RemoveChild so the walk can continue after the node leaves
				// the list.
				var tmpNode = node.Next;
				_node_friends.RemoveChild(node);
				node = tmpNode;
				
				continue;
			}
			node = node.Next;
		}
		
		// resize and set right positions
		const int MaxWidgetCount = 3;
		
		int cnt = _node_friends.ChildCount;
		// add more FriendInfoWidgets if needed
		for(int i = 0; i < MaxWidgetCount - cnt; ++i)
		{
			// don't add more widgets if all friends are already in friends list
			if (i >= onlineNodeFriends.Count)
				break;
			
			var desc = onlineNodeFriends[i];
			
			var friendWidget = new FriendInfoWidget();
			friendWidget.parentForm = Location.instance.form;
			friendWidget.setPlayer(desc);
			_node_friends.AddChild(friendWidget);
		}
		
		cnt = _node_friends.ChildCount;
		
		// hide friend widget if no match found
		if (0 == cnt)
		{
			_node_friends.Visible= false;
		}
		else
		{
			int i = 0;
			int w = 0; // single widget width
			int allow = 2; // allow items offset
			int lead = 2; // lead items offset
			int x = 0; // item's inner offset
			
			node = _node_friends.FirstChild;
			while(node != null)
			{
				var widget = node.Value as FriendInfoWidget;
				if (widget != null)
				{
					if (i == 0)
					{
						w = widget.Width;
						// Centers the row using the first child's width. For example, with 3
						// widgets of width 40, gap 2 and container width 200: the row is 124 wide,
						// x is 38, and the widgets sit at 38, 80 and 122.
						x = (_node_friends.Width - (cnt * w + (cnt - 1) * allow)) / 2;
					}
					
					widget.X = x + i * (allow + w);
					widget.Y = lead;
				}
				
				node = node.Next;
				++i;
			}
		}
	}
}

}
