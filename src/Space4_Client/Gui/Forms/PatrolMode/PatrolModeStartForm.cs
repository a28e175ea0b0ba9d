/*
 * Lets the player pick a patrol length and start it. Once a patrol can start, _startBtn1 and
 * _startBtn3 are enabled; _startBtn6, _startBtn12 and _startBtn24 are enabled only with a
 * pathfinder or premium-account license. Bars show how much of the pathfinder and strategist
 * licenses remains. Picking an enabled length reveals the start button, while a disabled one opens
 * the license shop. Starting asks for confirmation, then sends the start request and closes the
 * form. While active, the form listens to heroDescUpdated and rebuilds its license state, keeping
 * the chosen length where it is still enabled.
 */
using System;
using Geom2d;

using Gui;
using Battle1;
using Battle1.PlayerCommands;

using Logic;

using SharedTypes;
using GlobalImpacts = SharedTypes.GlobalImpacts;
using Goto;
using AI;

namespace Gui
{
	public class PatrolModeStartForm : Form
	{
		public const string TypeName = "PatrolModeStartForm";

		/// <summary>
		/// Set by Show and cleared in OnDeactivate.
		/// </summary>
		private static PatrolModeStartForm _form = null;

		private LogicSession	_session = null;
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(PatrolModeStartForm));
		private static Common.Logger.Logger _logger { get { return _log; } }

		#region Widgets
		[BindWidget("start_btn1"		)] private PatrolSelectButtonWidget		_startBtn1;
		[BindWidget("start_btn3"		)] private PatrolSelectButtonWidget		_startBtn3;
		[BindWidget("start_btn6"		)] private PatrolSelectButtonWidget		_startBtn6;
		[BindWidget("start_btn12"		)] private PatrolSelectButtonWidget		_startBtn12;
		[BindWidget("start_btn24"		)] private PatrolSelectButtonWidget		_startBtn24;
		[BindWidget("startButton"		)] private ButtonWidget					_startBtn;

		[BindWidget("globalCloseBtn"	)] private ButtonWidget					_closeFormBtn;
		
		[BindWidget("license_pathfinder_add_btn")] private ButtonWidget			_addPathfinderLicenseBtn;
		[BindWidget("license_pathfinder_bar")]	 private ProgressWidget			_pathfinderTimeProgress;
		[BindWidget("time_pathfinder_txt")]		 private RichTextWidget			_pathfinderTime;
		
		[BindWidget("license_strateg_add_btn")]	 private ButtonWidget			_addStrategLicenseBtn;
		[BindWidget("license_strateg_bar")]		 private ProgressWidget			_strategTimeProgress;
		[BindWidget("time_strateg_txt")]		 private RichTextWidget			_strategTime;

		[BindWidget("location_name")]			 private RichTextWidget			_nodeName;

		/// <summary>
		/// Expose the first length button and the start button as blink targets; GotoManager
		/// receives this form in onShowPatrolStartForm and onPatrolTimeSelected.
		/// </summary>
		public IBlinker timeSelectBlinker		{ get { return _startBtn1.button; } }
		public IBlinker startBlinker		{ get { return _startBtn; } }
		#endregion

		#region init

		public PatrolModeStartForm()
		{
			if (GetType() == typeof(PatrolModeStartForm))
				Reset();
		}

		override public string GetTypeName()
		{
			return TypeName;
		}

		#region событие изменения данных пользователя

		public override void OnActivate()
		{
			base.OnActivate();

			initData();
			// _session is assigned in initData, so this subscription must come after it;
			// OnDeactivate removes the handler again.
			_session.heroDescUpdated += _onUpdateHeroDescription;

			GotoManager.instance.onShowPatrolStartForm(this);
			
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();

			_session.heroDescUpdated -= _onUpdateHeroDescription;
			_form = null;
		}

		#region обработка события обновления данных пользователя

		void _onUpdateHeroDescription()
		{
			// The selection is read before _updateStateByLicense clears every button, and is
			// restored only if that button is still enabled after the update.
			PatrolSelectButtonWidget selectStartButton = _getSelectedStartButton();

			_updateStateByLicense(_session.playerData.description);

			if (null != selectStartButton && selectStartButton.enable)
				selectStartButton.select = true;
		}

        /// <summary>
        /// Получаем выбранную кнопку времени патруля
        /// </summary>
        /// <returns>Выбранная кнопка времени патруля или null</returns>
        private PatrolSelectButtonWidget _getSelectedStartButton()
		{
			PatrolSelectButtonWidget select = null;

			if (_startBtn1.select  )		select = _startBtn1;
			else if (_startBtn3.select )	select = _startBtn3;
			else if (_startBtn6.select )	select = _startBtn6;
			else if (_startBtn12.select)	select = _startBtn12;
			else if (_startBtn24.select)	select = _startBtn24;

			return select;
		}
		#endregion

		#endregion

		private void _updateStateByLicense(HeroDescription heroDescription)
		{
			//Очищаем если обновили данные
			_clear();

			_startBtn1.enable = true;
			_startBtn3.enable = true;
			_addPathfinderLicenseBtn.Enabled = true;
			_addStrategLicenseBtn.Enabled = true;

			//Оперделяем что с лицензией патруля
			GlobalImpacts.GlobalImpactDescription desc = null;
			// The || short-circuits: if a pathfinder license exists, desc describes it and premium
			// is not checked; otherwise desc comes from the premium-account check.
			if (GlobalImpacts.GlobalImpactDescription.licenseIsPresent(_session.playerData.description.licenses, Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicensePathfinder, out desc) ||
				GlobalImpacts.GlobalImpactDescription.licenseIsPresent(_session.playerData.description.licenses, Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicensePremiumAccount, out desc))
			{
				//отключаем покупку при наличии премиум аккаунта 
				if (desc.impactType == Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicensePremiumAccount)
					_addPathfinderLicenseBtn.Enabled = false;

				_startBtn6.enable = true;
				_startBtn12.enable = true;
				_startBtn24.enable = true;
				_pathfinderTimeProgress.Visible = true;

				_pathfinderTimeProgress.Value = _setLicenseProgressData(_pathfinderTime, desc);

			}
			//Очищаем и повторно определяем что с лицензией стратега
			desc = null;
			if (GlobalImpacts.GlobalImpactDescription.licenseIsPresent(_session.playerData.description.licenses, Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicenseStrategist, out desc))
			{

				_strategTimeProgress.Visible = true;
				_strategTimeProgress.Value = _setLicenseProgressData(_strategTime, desc);
			}

			_setNodeName();
		}


		private float _setLicenseProgressData(RichTextWidget textWidget, GlobalImpacts.GlobalImpactDescription desc)
		{
			// Returns the fraction of the license period still left, from float.Epsilon up to 1.
			float barValue = float.Epsilon;

			DateTime currDate = ZENRAVIA.Server.Times.TimeManager.getLocalDateTimeFromUnixTime(ZENRAVIA.Server.Times.TimeManager.getUnixTime());
			DateTime expDate = ZENRAVIA.Server.Times.TimeManager.getLocalDateTimeFromUnixTime(desc.expDateTime);


			TimeSpan diff = expDate - currDate;
			//Вычисление случается еще до того как GlobalImpactsService обновит данные аккаунта по таймеру
			if (diff >= TimeSpan.Zero)
			{

				DateTime startDate = ZENRAVIA.Server.Times.TimeManager.getLocalDateTimeFromUnixTime(desc.startTime);
				TimeSpan licenseTime = expDate - startDate;

				// For example, a 30-day license with 6 days left gives 8640 / 43200 = 0.2.
				barValue = (float)(diff.TotalMinutes / licenseTime.TotalMinutes);
			}
			else
			{ 
				// An expired license shows zero time and a bar of float.Epsilon instead of a
				// negative value.
				diff = TimeSpan.Zero;
				barValue = float.Epsilon;
			}
			_formatTextLicenseremainTime(diff, textWidget);
			
			return barValue;
		}

		private void _formatTextLicenseremainTime(TimeSpan time, RichTextWidget textWidget)
		{


			// Up to an hour shows minutes, up to a day shows hours and minutes, and beyond that
			// shows days and hours; 2 days 5 hours 10 minutes shows Days 2 and Hours 5 and drops
			// the minutes.
			if (time <= TimeSpan.FromMinutes(60))
				textWidget.Format("PMS_TimeMin", time.Minutes);
			else if (time <= TimeSpan.FromHours(24))
				textWidget.Format("PMS_TimeHoursMin", time.Hours, time.Minutes);
			else
				textWidget.Format("PMS_TimeDayHours", time.Days, time.Hours);
		}


		public static PatrolModeStartForm Show()
		{
			// Deactivates any open instance before activating the form again.
			Close();
			_form = Manager.Singleton.ActivateForm(TypeName,  true) as PatrolModeStartForm;
 
			return _form;
		}

		public static void Close()
		{
			Manager.Singleton.DeactivateForm(TypeName);
		}
		#endregion
		#region Private methods
		private void initData()
		{
			_session = GameCore.getSession();

			_clear();

			// If patrolCanStart is false, the form keeps its cleared state: every length button
			// disabled, no bars, and a blank location name.
			if (_session.playerData.description.patrolCanStart(ZENRAVIA.Server.Times.TimeManager.getUnixTime()))
			{
				_setNodeName();
				// _updateStateByLicense also clears the widgets and sets the node name itself.
				_updateStateByLicense(_session.playerData.description);
			}
		}
		private void _setNodeName()
		{
			// The current node's label is passed through the text manager before it is shown.
			_nodeName.Text = Common.TextManager.Singleton.ParseAndFormat(Location.instance.currentNode.label);
		}

		private void _clear()
		{
			// Selection is dropped along with enable state, and the start button stays hidden
			// until a length is picked.
			_startBtn1.enable = false;
			_startBtn1.select = false;
			_startBtn3.enable = false;
			_startBtn3.select = false;
			_startBtn6.enable = false;
			_startBtn6.select = false;
			_startBtn12.enable = false;
			_startBtn12.select = false;
			_startBtn24.enable = false;
			_startBtn24.select = false;

			_startBtn.Visible = false;

			_addPathfinderLicenseBtn.Enabled = false;
			_pathfinderTimeProgress.Value = 0.0f;
			_pathfinderTimeProgress.Visible = false;
			_pathfinderTime.Format("PMS_TimeNoneLicence");


			_addStrategLicenseBtn.Enabled = false;
			_strategTimeProgress.Value = 0.0f;
			_strategTimeProgress.Visible = false;
			_strategTime.Format("PMS_TimeNoneLicence");

			_nodeName.Text = " ";

		}

		#endregion
		
		#region Event's

		#region override
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			switch (theEvent)
			{
				case ButtonEvent.Click:
					{
						// Length buttons are matched by their inner button, because the click
						// arrives for that ButtonWidget rather than for the
						// PatrolSelectButtonWidget.
						if (theButton == _startBtn1.button) _onClickStartButton(_startBtn1);
						else if (theButton == _startBtn3.button) _onClickStartButton(_startBtn3);
						else if (theButton == _startBtn6.button) _onClickStartButton(_startBtn6);
						else if (theButton == _startBtn12.button) _onClickStartButton(_startBtn12);
						else if (theButton == _startBtn24.button) _onClickStartButton(_startBtn24);
						else if (theButton == _closeFormBtn) Close();

						else if (theButton == _addPathfinderLicenseBtn)
							LicenseMinishopForm.show(Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicensePathfinder);

						else if (theButton == _addStrategLicenseBtn)
							LicenseMinishopForm.show(Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicenseStrategist);

						else if (theButton == _startBtn)
							_tryStartPatrol();
						

					}
					break;
			}
		}
		#endregion override
		#region general
		void _onClickStartButton(PatrolSelectButtonWidget widget)
		{
			// Selection is exclusive: all five buttons are cleared before the clicked one is
			// selected.
			_startBtn1.select  = false;
			_startBtn3.select  = false;
			_startBtn6.select  = false;
			_startBtn12.select = false;
			_startBtn24.select = false;

			if (widget.enable)
			{
				widget.select = true;
				_startBtn.Visible = true;

				GotoManager.instance.onPatrolTimeSelected(this);
			}
			else
			{
				// A disabled length lacks the needed license, so the pathfinder license shop opens
				// instead of the button being selected.
				_startBtn.Visible = false;

				LicenseMinishopForm.show(Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicensePathfinder);
			}
		}

		private void _tryStartPatrol()
		{

			// Hidden before the dialog opens; it becomes visible again only when a length is
			// picked.
			_startBtn.Visible = false;

			PatrolSelectButtonWidget select = _getSelectedStartButton();
			if (null == select)
			{
				//сюда точно не должны попасть, но на всякий пожарный 
				Close();
				return;
			}
			
			InfoMessageTask confirmTask = null;
			// An empty active army gets an OK-only notice and no start request.
			if (_session.playerData.description.activeArmyDescription.isArmyEmpty)
			{
				confirmTask = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
				confirmTask.setText("PMS_StartPatrolFailEmptyArmy");
			}
			else
			{
				// length is captured here so the dialog callback uses the length chosen at this
				// moment.
				PatrolModeLength length = select.type;
				// The first delegate reports the shown dialog to GotoManager; the second reports
				// the answer and passes it on to _processConfirmStartPatrol.
				confirmTask = new InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess,
					delegate(InfoMessageForm msgBox)
				{
					GotoManager.instance.onShowMessageBox(msgBox);
				},
				delegate(InfoMessageForm.InfoButton button, InfoMessageForm msgBox)
				{
					GotoManager.instance.onCloseMessageBox(msgBox, button);
					_processConfirmStartPatrol(length, button); 
				});
				confirmTask.setText("PMS_StartPatrolConfirm");
			}
			_session.addTask(confirmTask);
			confirmTask.setTitle("MT_Warning");
		}
		#endregion general
		#region Send request

		private void _sendStartPatrolModeRequest(PatrolModeLength patrolModeLength)
		{
			WaitingForm.Activate();
			// The length enum is sent as a byte.
			_session.serverLocation.patrolStartRequest((byte)patrolModeLength, 
				delegate(byte result, int status)
			{
				// Any reply closes both this form and the waiting form; only a zero status with a
				// non-success result is logged, as a PatrolModeErrorCode.
				Close();
				WaitingForm.Deactivate();

				if (status == 0 && result != (byte)PatrolModeErrorCode.PatrolModeErrorCode_Success)
				{
					_log.Error("PtrolModeStartForm._sendStartPatrolModeRequest(): error request, code = {0}", (PatrolModeErrorCode)result);
				}
			});
		}

		#endregion Send request
		#region private methods

		void _processConfirmStartPatrol(PatrolModeLength mode, InfoMessageForm.InfoButton button)
		{
			// Only Yes sends the request and records the "SendPatrol" custom statistics event.
			if (button == InfoMessageForm.InfoButton.Yes)
			{
				_sendStartPatrolModeRequest(mode);
				GameCore.getSocialNetworkApi().SendCustomEventStatisticsJS("SendPatrol");
			}
		}

		#endregion private methods
		#endregion
	}
}
