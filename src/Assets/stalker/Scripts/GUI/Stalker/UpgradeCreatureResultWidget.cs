/*
 * Shows one upgrade result marker, success or failure, made of a picture and a particle effect
 * placed under a given parent. showSuccess and showFail both go through _show, which first calls
 * hide, so at most one marker exists at a time. The static _instance holds that marker until hide
 * releases its effect and detaches it from its parent.
 */
using Geom2d;

namespace Gui
{
	public class UpgradeCreatureResultWidget : CustomWidget
	{
		public const string TypeName = "UpgradeCreatureResultWidget";
		public const string successImageId	= "textures/interface/upgrade_creatures/upgrade_suc";
		public const string failImageId	= "textures/interface/upgrade_creatures/upgrade_fail";

		public const string successPrefabName = "prefabs/gui_effects/fx_upgrade_suc";
		public const string failPrefabName = "prefabs/gui_effects/fx_upgrade_fail";

		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(UpgradeCreatureResultWidget));
		private static UpgradeCreatureResultWidget _instance = null;

		[BindWidget("image")]
		protected ImageWidget _imageWidget;

		[BindWidget("effect")]
		protected ParticleEmitterWidget _effectWidget;

		public UpgradeCreatureResultWidget()
		{
			// Reset runs only when exactly this type is constructed, not for a subclass.
			if (GetType() == typeof(UpgradeCreatureResultWidget))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public static void showFail(Widget parent, Vector pos)
		{
			_show(parent, pos, failImageId, failPrefabName);
		}

		public static void showSuccess(Widget parent, Vector pos)
		{
			_show(parent, pos, successImageId, successPrefabName);
		}

		public static void hide()
		{
			if (_instance != null)
			{
				// The effect is released before the widget leaves its parent, while _instance
				// still points at it.
				_instance._effectWidget.ReleaseEffect();
				_instance.Parent.RemoveChild(_instance);
				// Clearing the field makes a second hide call do nothing.
				_instance = null;
			}
		}

		private static void _show(Widget parent, Vector pos, string imageId, string prefabName)
		{
			// Any marker already shown is removed first, so repeated calls replace it.
			hide();
			_instance = new UpgradeCreatureResultWidget();
			parent.AddChild<UpgradeCreatureResultWidget>(_instance);
			_instance._imageWidget.ImageId = imageId;
			_instance.Position = pos;
			_instance._effectWidget.PrefabName = prefabName;
			// The effect starts last, after PrefabName has been set.
			_instance._effectWidget.StartEffectEx();
		}
	}
}
