/*
 * Shows the valor medal dialog in a small layout with two reward slots or a large one with six. It
 * works either as a reward picker or, when count and limit data are supplied, as a read-only view
 * of wins. The static Show creates or reuses the one tracked form, stores the data through
 * _initData and builds the slot widgets in _initWidgets; OnDeactivate clears the tracked form. In
 * picker mode, selecting a slot enables closing or sharing, and _closeForm reports the chosen
 * index to the server with the session id before closing.
 */
using System;
using Common;
using System.Collections.Generic;

using Common.Logger;

using Logic;

using ZENRAVIAClient.UnityClient;

namespace Gui
{
	public class ValorMedalForm : Form
	{
		/// <summary>
		/// Values double as indexes into _forms: Small is 0 and Large is 1, while Unknown (-1)
		/// marks a name that matched neither.
		/// </summary>
		public enum Mode
		{
			Unknown = -1,
			Small = 0,
			Large = 1,
		}

		/// <summary>
		/// Large shows six slots in three columns and Small shows two in two columns. Units beyond
		/// the slot count get no slot, and more than six units is logged as an error.
		/// </summary>
		private const int _maxSelUnitsCount = 6;
		private const int _minSelUnitsCount = 2;

		private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ValorMedalForm));
		/// <summary>
		/// Form names in Mode order; GetTypeName, isSupportedForm and the name constructor all rely
		/// on this order.
		/// </summary>
		private static string[] _forms = new string[] { "ValorMedalFormSmall", "ValorMedalFormLarge" };

		[BindWidget("nodeName")]
		private RichTextWidget _nodeName;
		[BindWidget("addInfo")]
		private RichTextWidget _addInfo;
		[BindWidget("rewardInfo")]
		private RichTextWidget _rewardInfo;
		[BindWidget("closeBtn")]
		private ButtonWidget _closeBtn;
		[BindWidget("globalCloseBtn")]
		private ButtonWidget _closeFormBtn;
		[BindWidget("rewardUnitsPanel")]
		private Widget _rewardUnitsPanel;
		[BindWidget("BR_share")]
		private ButtonExWidget _shareButton;

		/// <summary>
		/// Set by OnActivate; _initWidgets returns without doing anything until then.
		/// </summary>
		private bool _bControlsInited;

		private Mode _mode = Mode.Unknown;
		/// <summary>
		/// The single tracked instance, shared by Show, Close and isActiveForm, and cleared in
		/// OnDeactivate.
		/// </summary>
		private static ValorMedalForm _form;
		private SharedTypes.ValorMedalReward _data;
		private SharedTypes.CountLimitPair _valorInfo;
		private int _sessionId;
		private bool _viewMode;
		private List<ValorMedalRewardWidget> _items = new List<ValorMedalRewardWidget>();
		/// <summary>
		/// Index of the chosen slot, -1 while nothing is selected; _closeForm sends it to the
		/// server as text.
		/// </summary>
		private int _selId = -1;

		public static bool isActiveForm { get { return _form != null; } }

		public ValorMedalForm()
		{
			if (this.GetType() == typeof(ValorMedalForm))
			{
				this.Reset();
			}
		}

		public ValorMedalForm(string formName)
		{
			if (this.GetType() == typeof(ValorMedalForm))
			{
				this.Reset();
			}

			for (int i = 0; i < _forms.Length; i++)
			{
				if (_forms[i] == formName)
				{
					_mode = (Mode)i;
					break;
				}
			}
		}

		public override void Reset()
		{
			base.Reset();
			_items.Clear();
		}

		public override string GetTypeName()
		{
			return ValorMedalForm.GetTypeName(_mode);
		}

		public static string GetTypeName(Mode mode)
		{
			if (mode == Mode.Unknown)
			{
				return string.Empty;
			}
			return _forms[(int)mode];
		}

		public static bool isSupportedForm(string formName)
		{
			for (int i = 0; i < _forms.Length; i++)
			{
				if (_forms[i] == formName)
				{
					return true;
				}
			}

			return false;
		}

		public override void OnActivate()
		{
			base.OnActivate();

			_bControlsInited = true;
			SocialNetworkApi api = GameCore.getSocialNetworkApi();

			if (api != null)
			{
				_shareButton.Format(api.GetIcon());
			}
		}

		private void _initWidgets()
		{
			if (!_bControlsInited)
			{
				return;
			}
			// Both a location id and a node id are derived from the reward's nodId. A location
			// other than the current one is only logged, and the node label is still looked up in
			// the current location.
			uint locId = Logic.PlayerPersistentData.getLocationId(_data.nodId);
			if (Location.instance.uid != locId)
			{
				_log.Error("Location id {0} not corresponds oc valor medal node location", Location.instance.uid, locId);
			}

			uint nodeId = Logic.PlayerPersistentData.getNodeId(_data.nodId);
			Logic.NodeDescription nodeDesc = Location.instance.getNodeDesc(nodeId);
			string node = string.Empty;
			if (nodeDesc != null)
			{
				node = nodeDesc.label;
			}
			else
			{
				_log.Error("Node description not found for node {0}", nodeId);
			}

			if (_data.units != null && _data.units.Count > _maxSelUnitsCount)
			{
				_log.Error("Units count must be less or equal {0}", _maxSelUnitsCount);
			}
			_nodeName.Format(node);
			
			if (!_viewMode)
			{
				_addInfo.TextId = "VMF_MoneyReward";
				_addInfo.Format(Helper.GetFormattedMoneyString(_data.money));
			}
			else
			{
				_addInfo.TextId = "VMF_WinsInfo";
				_addInfo.Format(_valorInfo.count, _valorInfo.limit);
			}

			// unitsActive is true only in picker mode with a unit list. In that case the close and
			// share buttons start disabled and a selection enables them; in view mode, or when no
			// units were sent, they are enabled from the start.
			bool unitsActive = this.isUnitsActive();

			_closeBtn.Enabled = _shareButton.Enabled = _viewMode || (!_viewMode && !unitsActive);
			_closeFormBtn.Visible = _viewMode;
			_rewardInfo.Visible = _viewMode;

			// Slots form a grid with equal horizontal gaps, sized from the first widget: spacing =
			// (panelWidth - col * itemW) / (col + 1). For a 300-wide panel, 80-wide items and
			// three columns this gives (300 - 240) / 4 = 15, so x = 15, 110, 205. Rows are stacked
			// at itemH with no vertical gap.
			int rewardUnitCount = (_mode == Mode.Large) ? _maxSelUnitsCount : _minSelUnitsCount;
			int col = (_mode == Mode.Large) ? 3 : 2;
			int itemW = 0;
			int itemH = 0;
			int spacing = 0;
			int w = _rewardUnitsPanel.Width;
			bool initMetric = true;
			for (int i = 0; i < rewardUnitCount; i++)
			{
				ValorMedalRewardWidget rewardItem = new ValorMedalRewardWidget();
				if (initMetric)
				{
					initMetric = false;
					itemW = rewardItem.Width;
					itemH = rewardItem.Height;
					spacing = (w - col * itemW) / (col + 1);
				}

				// Slots past the end of the unit list get a null reward unit.
				SharedTypes.ValorMedalReward.RewardUnit rewardUnit = this._getRewardUnit(i);
				rewardItem.init(i, rewardUnit, unitsActive);
				rewardItem.Listener += new ValorMedalRewardWidget.SelectListener(onRewardSelect);
				_items.Add(rewardItem);
				_rewardUnitsPanel.AddChild(rewardItem);
				int itemX = i % col;
				int itemY = i / col;
				rewardItem.Position = new Geom2d.Vector(spacing + itemX * (itemW + spacing), itemY * itemH);
			}

			// With a single unit there is nothing to choose, so it is preselected and the buttons
			// are enabled.
			if (_data.units != null && _data.units.Count == 1)
			{
				_selId = 0;
				_closeBtn.Enabled = _shareButton.Enabled = true;
				this._updateSelection();
			}

			SocialNetworkApi api = GameCore.getSocialNetworkApi();
			bool bSupportOpShare = api != null && api.IsSupportedShare();

			// The share button replaces the close button only in picker mode on a platform that
			// supports sharing; sharing also sends the answer through _closeForm.
			if (_shareButton != null && _closeBtn != null)
			{
				if (bSupportOpShare && unitsActive)
				{
					_shareButton.Visible = true;
					_closeBtn.Visible = false;
				}
				else
				{
					_shareButton.Visible = false;
					_closeBtn.Visible = true;
				}
			}
		}

		private SharedTypes.ValorMedalReward.RewardUnit _getRewardUnit(int unitIndex)
		{
			if (_data.units == null || _data.units.Count <= unitIndex)
			{
				return null;
			}
			return _data.units[unitIndex];
		}

		internal bool isUnitsActive()
		{
			return !_viewMode && _data.units != null;
		}

		/// <summary>
		/// A tracked form of the same mode is returned as it is and does not receive the new data.
		/// A tracked form of a different mode is closed, and the recursive call activates the
		/// requested mode once OnDeactivate has cleared _form. Mode.Unknown with no tracked form
		/// returns null.
		/// </summary>
		internal static ValorMedalForm Show(Mode mode, SharedTypes.ValorMedalReward data
			, SharedTypes.CountLimitPair valorInfo, int sessionId)
		{
			if (null == _form)
			{
				if (mode == Mode.Unknown)
				{
					return null;
				}
				_form = Manager.Singleton.ActivateForm(GetTypeName(mode)) as ValorMedalForm;
				_form._initData(data, valorInfo, sessionId);
			}
			else if(_form._mode != mode)
			{
				Close();
				_form = ValorMedalForm.Show(mode, data, valorInfo, sessionId);
			}
			
			return _form;
		}

		public static void Close()
		{
			Manager.Singleton.DeactivateForm(_form);
		}

		private static void _Clear()
		{
			_form = null;
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
			_Clear();
		}

		private void _initData(SharedTypes.ValorMedalReward data, SharedTypes.CountLimitPair valorInfo, int sessionId)
		{
			_data = data;
			_valorInfo = valorInfo;
			_sessionId = sessionId;
			// A non-null valorInfo selects view mode, which shows the win count against the limit
			// instead of the money reward and turns off picking.
			_viewMode = (_valorInfo != null);
			if (!_viewMode && !LevelUpForm.isActiveForm)
			{
				Audio.SoundManager.Singleton.PlaySound("level_up");
			}
			this._initWidgets();
		}

		public void onRewardSelect(ValorMedalRewardWidget theWidget, int index)
		{
			bool unitsActive = this.isUnitsActive();
			if (!unitsActive || theWidget == null)
			{
				return;
			}

			_selId = index;
			_closeBtn.Enabled = _shareButton.Enabled = true;
			this._updateSelection();
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			if (theEvent == ButtonEvent.Click)
			{
				if (theButton == _closeBtn)
				{
					this._closeForm();
				}
				else if (theButton == _closeFormBtn)
				{
					Close();
				}
                else if (theButton == _shareButton)
                {
                    SharingInfo info = new SharingInfo();
                    info.Title = Common.TextManager.Singleton.ParseAndFormat("VMF_WallPost_title");
                    info.Text = Common.TextManager.Singleton.GetText("VMF_WallPost_text");
                    info.Description = Common.TextManager.Singleton.ParseAndFormat("VMF_WallPost_description");
					info.SharingType = SharingInfo.Type.Sharing;
					info.Image = "awards/graduated.png";
                    SocialNetworkApi api = GameCore.getSocialNetworkApi();

                    if (api != null)
                    {
                        api.Publish(info);
                    }
                    this._closeForm();
                }
			}
		}

		public override void KeyDown(UnityEngine.KeyCode key)
		{
			switch (key)
			{
				case UnityEngine.KeyCode.Escape:
					// In view mode Escape defers to the base form. In picker mode it closes and
					// sends the answer only once a slot is selected; otherwise it does nothing.
					if (_viewMode)
					{
						base.KeyDown(key);
					}
					else if (_selId >= 0)
					{
						_closeForm();
					}
					break;

				default:
					base.KeyDown(key);
					break;
			}
		}

		private void _updateSelection()
		{
			for (int i = 0; i < _items.Count; i++)
			{
				ValorMedalRewardWidget item = _items[i];
				item.Selected = (_selId == i);
			}
		}

		private void _closeForm()
		{
			bool unitsActive = isUnitsActive();
			if (unitsActive)
			{
				// Only picker mode with units reports. The selected index is sent as a string,
				// along with the session id given to Show.
				GameCore.getSession().sendMessage((int)Protocol.MESSAGES.VALOR_MEDAL_REWARD_ANSWER, Protocol.ObjectId.invalidId, _selId.ToString(), _sessionId);
			}
			Close();
		}
	}
}
