/*
 * Holds a PlayerPawnWidget child and forwards init to it. updatePlayerWidget shows the pawn only
 * when the player is outside a node or is fake-moving.
 */
using UnityEngine;
using Logic;

namespace Gui
{
	public class PlayerPawnJointWidget : JointWidget
	{
		public new const string TypeName = "PlayerPawnJointWidget";
		[BindWidget("player_pawn")] protected PlayerPawnWidget 	_player_pawn;
		private LogicSession _session = GameCore.getSession();
		
		public PlayerPawnJointWidget()
		{
			// Если мы создаем класс, то сбрасываем значения, чтобы не наследовать их от предков
			if(this.GetType() == typeof(PlayerPawnJointWidget))
			{
				Reset();
			}
		}
		
		public override string	GetTypeName()
		{
			return TypeName;
		}

		public void updatePlayerWidget()
		{
			if(_player_pawn == null)
				return;
			
			bool in_location = Location.isPlayerInNode();
			bool is_fake_moving = Location.isPlayerFakeMoving();
			// The pawn is hidden only when the player is in a node and is not fake-moving.
			_player_pawn.Visible = !in_location || is_fake_moving;
		}
		
		internal void init()
		{
			if(_player_pawn == null)
				return;
			
			_player_pawn.init();
		}
	}
}
