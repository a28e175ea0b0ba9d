using System.Collections.Generic;
using System.Text;
using Gui;

namespace Goto
{
	/// <summary>
	/// Follows the player's way through the forms for the "go to" guidance of quest tasks (ScriptType: get an
	/// item, buy or upgrade a creature, send a gift, go on patrol...). The forms report each step the player takes
	/// (a form shown, a button clicked, a dialog closed); GotoManager keeps these steps, with the game time at
	/// which they happened, as the trail that a guidance script reads, and logs them.
	/// GuiSystem calls logicFrame every frame, which keeps the clock of the trail.
	/// </summary>
	public class GotoManager
	{
		private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(GotoManager));

		/// How many steps the trail keeps.
		private const int TrailLength = 32;

		private static GotoManager _instance;

		/// A step of the player: what was done, with what, and when.
		private struct Step
		{
			public string Name;
			public object[] Args;
			public float Time;
		}

		private readonly LinkedList<Step> _trail = new LinkedList<Step>();
		private float _time;

		public static GotoManager instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new GotoManager();
				}
				return _instance;
			}
		}

		//=======================================================================
		public void logicFrame(float theDelta)
		{
			_time += theDelta;
		}

		//=======================================================================
		// army manager, creatures, spells
		public void onShowArmyManagerForm(Form theForm) { _Record("ShowArmyManagerForm", theForm); }
		public void onShowGraveyardTab(Form theForm) { _Record("ShowGraveyardTab", theForm); }
		public void onSelectArmyManagerUnit(Form theForm, Widget theUnitWidget) { _Record("SelectArmyManagerUnit", theForm, theUnitWidget); }
		public void onShowSelectCountDialog(Form theDialog) { _Record("ShowSelectCountDialog", theDialog); }
		public void onCloseSelectCountDialog(bool isOk) { _Record("CloseSelectCountDialog", isOk); }
		public void onShowUpgradeCreatureForm(Form theForm) { _Record("ShowUpgradeCreatureForm", theForm); }
		public void onUpgradeCreature(uint theCreatureId) { _Record("UpgradeCreature", theCreatureId); }
		public void onShowSpellbookForm(Form theForm) { _Record("ShowSpellbookForm", theForm); }
		public void onShowUpgradeSpellForm(Form theForm) { _Record("ShowUpgradeSpellForm", theForm); }
		public void onUpgradeSpell() { _Record("UpgradeSpell"); }
		public void onClickResurrectUnitButton() { _Record("ClickResurrectUnitButton"); }

		// adventure map: actors, node shop, army info, battles
		public void onUpdateActorsPanel() { _Record("UpdateActorsPanel"); }
		public void onClickActorButton(uint theActorUid) { _Record("ClickActorButton", theActorUid); }
		public void onShowNodeShopForm(Form theForm) { _Record("ShowNodeShopForm", theForm); }
		public void onSelectNodeShopItem(uint theItemUid) { _Record("SelectNodeShopItem", theItemUid); }
		public void onShowArmyInfoForm(Form theForm) { _Record("ShowArmyInfoForm", theForm); }
		public void onClickStartBattleArmyInfoForm() { _Record("ClickStartBattleArmyInfoForm"); }
		public void onShowDuelStartForm(Form theForm) { _Record("ShowDuelStartForm", theForm); }
		public void onClickStartDuel() { _Record("ClickStartDuel"); }

		// message boxes
		public void onShowMessageBox(Form theMessageBox) { _Record("ShowMessageBox", theMessageBox); }
		public void onCloseMessageBox(Form theMessageBox, object theButton) { _Record("CloseMessageBox", theMessageBox, theButton); }

		// patrol
		public void onShowPatrolStartForm(Form theForm) { _Record("ShowPatrolStartForm", theForm); }
		public void onPatrolTimeSelected(Form theForm) { _Record("PatrolTimeSelected", theForm); }
		public void onShowPatrolProcessForm() { _Record("ShowPatrolProcessForm"); }

		// friends, gifts, dungeon invitations
		public void onShowFriendBoard() { _Record("ShowFriendBoard"); }
		public void onClickFriendBoardInvite() { _Record("ClickFriendBoardInvite"); }
		public void onClickSendGift() { _Record("ClickSendGift"); }
		public void onMouseEnterFriendBoardFriend(Widget theFriendWidget) { _Record("MouseEnterFriendBoardFriend", theFriendWidget); }
		public void onShowDungeonFriendsForm(Form theForm) { _Record("ShowDungeonFriendsForm", theForm); }
		public void onGetFirstInviteDungeonFriend(Widget theFriendWidget) { _Record("GetFirstInviteDungeonFriend", theFriendWidget); }
		public void onClickFriendListItemWidget(Form theForm, Widget theFriendWidget) { _Record("ClickFriendListItemWidget", theForm, theFriendWidget); }
		public void onClickInviteDungeonFriend() { _Record("ClickInviteDungeonFriend"); }

		//=======================================================================
		private void _Record(string theName, params object[] theArgs)
		{
			_trail.AddLast(new Step { Name = theName, Args = theArgs, Time = _time });
			while (_trail.Count > TrailLength)
			{
				_trail.RemoveFirst();
			}
			if (_Log.IsDebugEnabled)
			{
				_Log.Debug("goto step at {0:F2}s: {1}", _time, _Describe(theName, theArgs));
			}
		}

		private static string _Describe(string theName, object[] theArgs)
		{
			StringBuilder text = new StringBuilder(theName);
			text.Append('(');
			for (int i = 0; i < theArgs.Length; ++i)
			{
				if (i > 0)
				{
					text.Append(", ");
				}
				Widget widget = theArgs[i] as Widget;
				text.Append(widget != null ? widget.GetTypeName() + ":" + widget.Name : (theArgs[i] ?? "null").ToString());
			}
			text.Append(')');
			return text.ToString();
		}
	}
}
