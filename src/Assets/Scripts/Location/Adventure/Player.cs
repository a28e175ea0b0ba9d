using UnityEngine;
using Common.Logger;

namespace Gui
{
	/// <summary>
	/// The hero's pawn on the adventure map (Location creates it): its object walks between the nodes, and its
	/// PlayerPawnJointWidget on the AdventurePanel follows it on screen while the hero is out of a node (in a node,
	/// the node's MapNodeWiget shows the pawn). In namespace Gui (beside AdventurePanel, which binds playerZAnchor),
	/// so that it does not hide the battle's BattleClientProtocol.Player.
	/// </summary>
	public class Player : MonoBehaviour
	{
		private static readonly Logger _log = Logger.get(typeof(Player));

		/// <summary>
		/// Anchor widget of the AdventurePanel before which the pawn widget is inserted (Z sorting).
		/// </summary>
		public static Widget playerZAnchor { get; set; }

		private PlayerPawnJointWidget _widget;

		public PlayerPawnJointWidget widget
		{
			get { return _widget; }
		}

		/// <summary>Creates the pawn's widget on the location's form.</summary>
		public void initWidget(AdventurePanel form, Camera camera)
		{
			if (form == null)
			{
				_log.Error("Failed to initialize player widget: no form.");
				return;
			}
			if (_widget != null)
			{
				_widget.DetachSelf();
			}

			_widget = Gui.Factory.Singleton.CreateWidget(PlayerPawnJointWidget.TypeName) as PlayerPawnJointWidget;
			if (_widget == null)
			{
				_log.Error("Failed to create the player pawn widget.");
				return;
			}

			//Z sorting
			if (playerZAnchor != null && playerZAnchor.Parent == form)
			{
				form.AddChildBefore(_widget, playerZAnchor);
			}
			else
			{
				form.AddChildBefore(_widget, form.FirstChild);
			}
			_widget.Camera = camera;
			_widget.ObjectTransform = transform;
			_widget.init();
			updateWidget();
		}

		/// <summary>Shows the pawn widget while the hero is out of a node or walks to an army.</summary>
		public void updateWidget()
		{
			if (_widget != null)
			{
				_widget.updatePlayerWidget();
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
}
