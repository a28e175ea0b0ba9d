/*
 * Shows one selectable valor medal reward: a button holding a ValorMedalRewardContentWidget, the
 * unit's name and a selector image. init stores the index, the reward entry and the active flag,
 * and looks up the unit description by the reward's creature id. _initWidget then pushes these
 * into the name, the inner content and the button state. _initWidget is skipped until
 * OnAddedToParent has run, but OnAddedToParent calls it itself, so values from an earlier init
 * still appear. A click reports the stored index to the SelectListener, and hovering the button
 * shows a unit info tooltip.
 */
using DataStructs;
using SharedTypes;
using Common;

namespace Gui
{
	public class ValorMedalRewardWidget : CustomWidget, IToolTipOwner
	{
		public const string TypeName = "ValorMedalRewardWidget";

		[BindWidget("unitName")]
		protected RichTextWidget _unitName = null;

		[BindWidget("rewardBtn")]
		protected ButtonComplexWidget _rewardBtn = null;

		[BindWidget("selector")]
		protected ImageWidget _selector = null;

		public int index { get; private set; }

		private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ValorMedalRewardWidget));

		private ValorMedalReward.RewardUnit _rewardUnit = null;
		private ArmyUnit _unit = null;
		private bool _isActive = false;
		private bool _isInitialized = false;
		public bool _selected = false;

		private ValorMedalRewardContentWidget _internalContent = null;
		private ValorMedalRewardWidget.SelectListener mListener = null;

		private ToolTipData mToolTip = new ToolTipData();

		public ValorMedalRewardWidget()
		{
			if (GetType() == typeof(ValorMedalRewardWidget))
			{
				Reset();
			}
		}

		public bool Selected
		{
			get { return _selected; }
			// Setting Selected also shows or hides the selector image; writing the public
			// _selected field directly does not.
			set { _selected = value; _selector.Visible = _selected; }
		}

		public ValorMedalRewardWidget.SelectListener Listener
		{
			get
			{
				return mListener;
			}
			set
			{
				mListener = value;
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

			_rewardBtn.Listener += _onRewardButton;

			// _internalContent is null unless the button's internalWidget is a
			// ValorMedalRewardContentWidget, and in that case _initWidget skips it.
			_internalContent = _rewardBtn.internalWidget as ValorMedalRewardContentWidget;

			_initWidget();
		}

		private void _onRewardButton(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			if (theEvent == ButtonEvent.Click)
			{
				if (mListener != null)
				{
					// The listener receives the index given to init, which is 0 until init has
					// run.
					mListener(this, index);
				}
			}
			else if (theEvent == ButtonEvent.MouseEnter)
			{

				// No tooltip is shown when there is no unit description.
				if (_unit == null)
				{
					return;
				}

				Geom2d.Vector pos = theButton.WorldPosition;

				UnitInfoTooltipForm toolTipForm = Gui.ToolTip.ForceShow(this, pos, "UnitInfoTooltipForm", 0.5f)
				as UnitInfoTooltipForm;

				toolTipForm.setUnitDescription(_unit, null, null, false, false, StoreUnitWidget.ActionType.None);
			}
			else if (theEvent == ButtonEvent.MouseLeave)
			{
				// This closes the form by the same name that ForceShow opened above.
				Gui.ToolTip.Hide("UnitInfoTooltipForm");
			}
		}

		internal void init(int index, ValorMedalReward.RewardUnit rewardUnit, bool isActive)
		{
			_rewardUnit = rewardUnit;
			_isActive = isActive;
			
			this.index = index;
			
			if (_rewardUnit != null)
			{
				// A failed lookup is logged and leaves _unit null, which hides the name and skips
				// the tooltip.
				_unit = ArmyUnit.getDescByCreatureId(_rewardUnit.uid);
				if (_unit == null)
				{
					_log.Error("Can't get unit description by creatureId = {0}", _rewardUnit.uid);
				}
			}
			
			_initWidget();
		}

		private void _initWidget()
		{
			if (!_isInitialized)
			{
				return;
			}

			if (_internalContent != null)
			{
				// The count is 0 when there is no reward entry.
				_internalContent.init(_unit, _rewardUnit != null ? _rewardUnit.count : 0, _isActive);
			}

			if (_unit != null)
			{
				_unitName.Format(_unit.name);
			}

			_unitName.Visible = _unit != null;
			// The button is enabled only when the flag is active and a reward entry exists; with
			// no entry, MouseVisible is also cleared.
			_rewardBtn.Enabled = _isActive && _rewardUnit != null;
			_rewardBtn.MouseVisible = _rewardUnit != null;
		}
		
		public delegate void SelectListener(ValorMedalRewardWidget theWidget, int index);

		public ToolTipData ToolTip
		{
			get
			{
				return mToolTip;
			}
		}

		public bool IsMouseOver
		{
			get
			{
				// Mouse-over follows the reward button, not the whole widget.
				return _rewardBtn.IsMouseOver;
			}
		}
	}
}
