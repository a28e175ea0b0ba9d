/*
 * Shows one unit slot inside a valor medal reward button: an avatar, count texts and an active or
 * disabled look. init stores the unit, the count and the active flag, then calls _initWidget.
 * _initWidget does nothing until OnAddedToParent has set _isInitialized, and attaching does not
 * redraw, so init must be called after the widget is attached. For a known unit, _initWidget also
 * gives the current-count text an ArmyUnitContext built from the session's hero description.
 */
using DataStructs;
using Common;
using Logic;

namespace Gui
{
	public class ValorMedalRewardContentWidget : CustomWidget
	{
		public const string TypeName = "ValorMedalRewardContentWidget";
		private const string _resItemsFolder	= "textures/units_avatars/";

		[BindWidget("avatar")]
		protected ImageWidget _avatar = null;

		[BindWidget("active")]
		protected Widget _active = null;

		[BindWidget("disable")]
		protected Widget _disable = null;

		[BindWidget("unitCount")]
		protected RichTextWidget _unitCount = null;

		[BindWidget("unitCountCurrent")]
		protected RichTextWidget _unitCountWidget = null;
		
		public int index { get; private set; }

		private ArmyUnit _unit = null;
		private uint _count = 0;
		private bool _isActive = false;
		private bool _isInitialized = false;

		public ValorMedalRewardContentWidget()
		{
			if (GetType() == typeof(ValorMedalRewardContentWidget))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();

			_isInitialized = true;
		}

		internal void init(ArmyUnit unit, uint count, bool isActive)
		{
			_unit = unit;
			_count = count;
			_isActive = isActive;
			
			index = index;
			
			_initWidget();
		}

		private void _initWidget()
		{
			// Values passed to init before attaching are kept in the fields but are not drawn.
			if (!_isInitialized)
			{
				return;
			}

			if (_unit != null)
			{
				// The avatar path is "textures/units_avatars/" followed by the unit's icon name.
				_avatar.ImageId = _resItemsFolder + _unit.icon;
				_unitCount.Format(_count);
			}

			// With no unit, the slot always shows the disabled look and hides both count texts,
			// whatever the active flag says.
			_active.Visible = _isActive && _unit != null;
			_disable.Visible = !_isActive || _unit == null;
			_unitCount.Visible = _unit != null;
			_unitCountWidget.Visible = _unit != null;

			if (_unit != null)
			{
				LogicSession session = GameCore.getSession();
				// If the session, its player data or the hero description is missing, the
				// current-count text keeps its earlier context.
				if (session != null && session.playerData != null && session.playerData.description != null)
				{
					SharedTypes.HeroDescription description = session.playerData.description;
					_unitCountWidget.Context = new ArmyUnitContext(description, _unit.uid);
					_unitCountWidget.InvalidateText();
				}
			}
		}
	}
}
