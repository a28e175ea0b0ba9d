/*
 * Enables or disables a raid button and sets its tooltip, based on player level, movement and
 * battle-start flags, and a PvP access cooldown. The constructor builds three tooltip strings
 * whose positions match the State values. tryUpdateState takes frame deltas and calls updateState
 * at most about every 0.33 seconds. Calling updateState directly forces a refresh and restarts
 * that interval.
 */
using Common;
using System;
using Gui;
using SharedTypes;

namespace Gui
{
	public class RaidButton
	{
		/// <summary>
		/// The numeric values double as indexes into _tooltipTexts. MAXVAL is only the initial
		/// value, so the first update always applies a real state.
		/// </summary>
		enum State
		{
			DidableByLevel = 0,
			DisableByPenalty,
			Enable,
			MAXVAL
		}

		private const float _updateQuant = 0.33f;

		private ButtonWidget					_button;
		private State							_currSate = State.MAXVAL;
		private uint							_minLevel;
		/// <summary>
		/// Starting at float.Epsilon makes the first tryUpdateState call with any non-negative
		/// delta refresh at once.
		/// </summary>
		private float							_remainUpdateTime = float.Epsilon;
		private Logic.LogicSession				_session;
		private string[]						_tooltipTexts;

		public RaidButton(ButtonWidget widget, string platformSuffics)
		{
			_button = widget;
			_session = GameCore.getSession();
			_minLevel = _session.baseCoefficients.aPvPStartLevel;
			// The order must match State. Slot 0 is the level text, already formatted with the
			// minimum level. Slot 1 is a text id that is formatted later with the remaining
			// cooldown. Slot 2 is plain text.
			_tooltipTexts = new string[3];
			string text = "AP_Raid_Tooltip_Disable_" + platformSuffics;
			text = TextManager.Singleton.ParseAndFormat(text, new object[] { _minLevel });
			_tooltipTexts[0] = text;
			_tooltipTexts[1] = "AS_StartBattlePVPTip_Locked";
			text = TextManager.Singleton.GetText("AP_Raid_Tooltip_" + platformSuffics);
			_tooltipTexts[2] = text;
		}

		public bool buttonEnabled
		{
			get
			{
				return _button.Enabled;
			}
		}
		public bool isButton(ButtonWidget widget)
		{
			return widget == _button;
		}

		public void tryUpdateState(float dTime)
		{
			_remainUpdateTime -= dTime;
			// Example: after a reset to 0.33 with deltas of 0.1, the remainder goes 0.23, 0.13,
			// 0.03, then -0.07, so the fourth frame refreshes.
			if (_remainUpdateTime <= float.Epsilon)
			{
				updateState();
			}
		}

		public void updateState()
		{
			_remainUpdateTime = _updateQuant;
			bool eligibleLevel = !Location.instance.isMoving && !_session.waitingForStartBattle && _session.playerData.description.level >= _minLevel;
			if(eligibleLevel)
			{
				TimeSpan remColldown = Helper.getTimeRemainToAccessRaitingAsyncPvp(_session, true);
				// While the penalty lasts, the tooltip is reformatted on every refresh so the
				// countdown stays current. The Enable and level branches act only when the state
				// changes.
				if (remColldown > TimeSpan.Zero)
				{
					State state = State.DisableByPenalty;
					_button.ToolTip.TextId = _tooltipTexts[(int)state];
					_button.ToolTip.Format(new object[] { Common.TimeFormat.round(remColldown) });
					_setState(state);
				}
				else if (_currSate != State.Enable)
				{
					State state = State.Enable;
					_button.ToolTip.Text = _tooltipTexts[(int)state];
					_setState(state);
				}
			}
			else if (State.DidableByLevel != _currSate)
			{
				State state = State.DidableByLevel;
				_button.ToolTip.Text = _tooltipTexts[(int)state];
				_setState(state);
			}
		}

		private void _setState(State state)
		{
			_currSate = state;
			// The button is enabled only in the Enable state.
			_button.Enabled = State.Enable == state;
		}
	}
}
