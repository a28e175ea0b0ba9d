/*
 * Shows a running patrol: a progress bar with remaining-time text, a list that gains one row per
 * reward event once its time has passed, and a final summary row with battle and treasure counts.
 * OnActivate resets the widgets, looks up the adventure-panel widgets used by HitCheck, and adds a
 * start row. OnUpdate then polls the player's patrol data once per second and closes the form when
 * that data is gone or marked closed. _lastAddedIndex holds the index of the latest row so each
 * reward is added once, with -1 for the start row and int.MaxValue for the finish row.
 */
using Geom2d;

using Gui;
using Battle1;
using Battle1.PlayerCommands;
using Logic;
using SharedTypes;

using SharedTypes;
using Goto;
using PatrolMode;

namespace Gui
{
	public class PatrolModeProcessForm : Form
	{
		public const string TypeName = "PatrolModeProcessForm";
		public const string ICON_MONEY_ENABLE = "textures/interface/PatrolMode/ic_nagrada_30x30";
		
		/// <summary>
		/// Seconds between polls of patrol data in OnUpdate.
		/// </summary>
		private const float _updateQuant = 1.0f;
		/// <summary>
		/// The start row index -1 is below every reward index 0..n-1, and the finish row index
		/// int.MaxValue is above them, so one comparison with _lastAddedIndex orders all three
		/// kinds of row.
		/// </summary>
		private const int _startItemIndex = -1;
		private const int _finishItemIndex = int.MaxValue;

		private int _lastAddedIndex = int.MinValue;
		/// <summary>
		/// Starting at float.Epsilon makes the first OnUpdate tick fall below the threshold, so the
		/// first poll happens at once instead of after a full second.
		/// </summary>
		private float _remainQuant = float.Epsilon;

		private LogicSession	_session;
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(PatrolModeProcessForm));

		[BindWidget("globalCloseBtn"	)] private ButtonWidget		_closeFormBtn;

		[BindWidget("time_bar"			)] private ProgressWidget	_patrolTimeProgressWidget;
		[BindWidget("time_bar_txt")] private RichTextWidget _patrolTimeTextWidget;
		[BindWidget("cancelButton"		)] private ButtonWidget		_cancelButtonWidget;
		[BindWidget("text_info")			] private RichTextWidget	_infoTextWidget;
		[BindWidget("listView"			)] private ListViewWidget	_listViewWidget;

		/// <summary>
		/// Set by finish; it stops polling in OnUpdate and makes the cancel button send the close
		/// request without asking.
		/// </summary>
		private bool _isFinish = false;

		/// <summary>
		/// Widgets of the AdventurePanel form found by _findGuiItems; each stays null if the panel
		/// or widget is absent, and HitCheck tests each one for null.
		/// </summary>
		private Widget		_settingsButton;
		private Widget		_settingsPanel;
		private Widget		_musicMenuButton;
		private Widget		_soundMenuButton;
		private Widget		_fullscreenMenuButton;
		private ChatWidget	_chatWidget;

		public PatrolModeProcessForm()
		{
			if (GetType() == typeof(PatrolModeProcessForm))
				Reset();
		}
		#region UI
		override public string GetTypeName()
		{
			return TypeName;
		}

		public static PatrolModeProcessForm Show()
		{
			var form = Manager.Singleton.ActivateForm(TypeName, false) as PatrolModeProcessForm;

			form.UpdateState(UpdateOptions.Force);

			return form;
		}

		public static void Close()
		{
			Manager.Singleton.DeactivateForm(TypeName);
		}

		public override void OnActivate()
		{
			base.OnActivate();
			
			_initData();
			GotoManager.instance.onShowPatrolProcessForm();
		}
		#endregion
		#region events	
		void _onCancelBtnClick()
		{
			// After finish the button reads "PMP_End", so closing a finished patrol needs no
			// confirmation.
			if (_isFinish)
			{
				_sendPatrolCloseRequest();
				return;
			}
			
			// Before the end, aborting needs Yes in a Yes/No dialog; any other answer leaves the
			// patrol running.
			var confirmTask = new InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess, delegate(InfoMessageForm.InfoButton button)
			{
				if (button == InfoMessageForm.InfoButton.Yes)
					_sendPatrolCloseRequest();
			});
			// The task is queued on the session first, and only then given its title and text
			// keys.
			_session.addTask(confirmTask);
			confirmTask.setTitle("MT_Warning");
			confirmTask.setText("PMP_AbortPatrolConfirm");
		}
		#endregion
		#region ovveride event handler
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			switch (theEvent)
			{
				case ButtonEvent.Click:
					{
						if (theButton == _cancelButtonWidget)
							_onCancelBtnClick();
						else if (theButton == _closeFormBtn)
							Close();
					}
					break;
			}
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			if(_isFinish)
				return;

			// Counts down the poll interval; at 60 frames per second, about 60 ticks pass between
			// polls.
			_remainQuant -= theDelta;
			if (_remainQuant < float.Epsilon)
			{
				_remainQuant = _updateQuant;

				var currDescr = _session.playerData.description;
				if (currDescr == null ||
					currDescr.patrolModeData == null ||
                    currDescr.patrolModeData.timeClosePatrol > 0)
				{
					// A missing description or missing patrol data, or a positive timeClosePatrol,
					// means there is no running patrol to show, so the form closes.
					Close();
					return;
				}
				int currTime = ZENRAVIA.Server.Times.TimeManager.getUnixTime();
				// length is cast to byte and treated as hours; for example, a length of 3 gives
				// 10800 seconds, so a start at 1000 finishes at 11800.
				int totalTime = ((byte)currDescr.patrolModeData.length) * 3600; // часы привели к секундам
				int finishTime = currDescr.patrolModeData.startTime + totalTime;

				_updateProgress(currTime, totalTime, finishTime);

				if (currDescr.patrolModeData.listRewards != null)
				{
					var countEvent = currDescr.patrolModeData.listRewards.Count;
					// Rewards are read in list order and taken to be sorted by eventTime, which is
					// what lets the loop break at the first future event.
					for (int i = 0; i < countEvent; i++)
					{
						var timeEvent = currDescr.patrolModeData.listRewards[i].eventTime;
						if (timeEvent <= currTime)
						{
							// Skips rows already added on earlier polls, so each reward appears
							// only once.
							if (_lastAddedIndex < i)
							{
								var itemData = PatrolMode.PatrolModeDataParser.getDataByIndex(currDescr.patrolModeData, i);
								if (itemData != null)
								{
									addItem(itemData, false, i);
								}
								else
								{
									// A reward whose row data can't be built is logged and skipped
									// without advancing _lastAddedIndex, so it is tried again on
									// the next poll.
									_log.Error("Error parse data for init form patrol mode.");
									continue;
								}
							}
						}
						else
						{ 
							//Последующие будут еще более поздними 
							break;
						}
					}
				}

				// This holds until finish adds the row with index int.MaxValue; after that,
				// _isFinish also stops all polling.
				if (finishTime <= currTime && _lastAddedIndex <_finishItemIndex)
				{
					var itemData = PatrolMode.PatrolModeDataParser.getFinishItem(totalTime, currDescr.patrolModeData.rewardModifier, currDescr.patrolModeData.finishMoney);
					finish(itemData);
				}
			}
		}

        public override bool HitCheck(Geom2d.Vector position)
        {
            // The settings sub-buttons count only while the settings panel is visible.
            bool settingPanelVisible = (null != _settingsPanel && _settingsPanel.Visible);

            // The chat counts by its whole area while shown, and only by its hide button while
            // hidden.
            bool insideWidgets =
              //проверяет вхождение мыши в кнопку настроек из Adventure Panel
              (null != _settingsButton && _settingsButton.WorldRect.Contains10(position))
              ||
              //проверяет вхождение мыши в панель настроек из Adventure Panel
              (settingPanelVisible && null != _musicMenuButton && _musicMenuButton.WorldRect.Contains10(position))
              ||
              (settingPanelVisible && null != _soundMenuButton && _soundMenuButton.WorldRect.Contains10(position))
              ||
              (settingPanelVisible && null != _fullscreenMenuButton && _fullscreenMenuButton.WorldRect.Contains10(position))

              ||
              //проверяет вхождение мыши в окно чата из Adventure Panel
              (null != _chatWidget && !_chatWidget.isHidden && _chatWidget.HitCheckEx(position))
              ||
              (null != _chatWidget && _chatWidget.isHidden && _chatWidget.HideButton.WorldRect.Contains10(position))

        ;
            //если мышь внутри одного из перечисленных классов - ЛОЖЬ
            return !insideWidgets;
        }
		#endregion
		#region public
		public void addItem(PatrolMode.ListViewInitData itemData, bool once, int itemIndex)
		{
			if (itemData != null)
			{
				// odd is true when the list holds an even number of rows, so the first row (count
				// 0) gets true, the second false, and so on alternately.
				bool odd = 0 == _listViewWidget.GetItemCount() % 2;
				var item = PatrolModeListVeiwItem.create(itemData, odd);

				if (item != null)
				{
					// _lastAddedIndex moves only when a row was actually built. The start and
					// finish rows pass once = true and are scrolled into view, while reward rows
					// pass false.
					_lastAddedIndex = itemIndex;
					_listViewWidget.AddItem(item, once);
					if (once)
						_listViewWidget.EnsureVisible(item);
				}
			}
		}

		public void finish(PatrolMode.ListViewInitData item)
		{
			// Index int.MaxValue makes every later finish check in OnUpdate fail.
			addItem(item, true, _finishItemIndex);

			// Перевод кнопки отмены в кнопку завершить
			_cancelButtonWidget.Format("PMP_End");

			int battlesCount;
			int winCount;
			int treasureCount;
			// The counts come from the whole listRewards list, not only from the rows shown.
			_getPatrolInfo(out battlesCount, out winCount, out treasureCount);

			// The treasure count appears only when at least one treasure was found; otherwise the
			// shorter key leaves it out.
			if (treasureCount > 0)
				_infoTextWidget.Format("PMP_InfoResult_Full", battlesCount, winCount, treasureCount);
			else
				_infoTextWidget.Format("PMP_InfoResult_Small", battlesCount, winCount);

			_isFinish = true;
		}
		#endregion
		#region private methods

        //находит все связанные по взаимодействию виджеты
        private void _findGuiItems()
        {
			Form panel = Manager.Singleton.FindForm(
				"AdventurePanel"
			);

            if (null != panel)
            {
                _settingsButton = panel.FindWidget<ButtonExWidget>(w => w.Name == "setting");
                _settingsPanel = panel.FindWidget<Gui.Customs.SettingsWidget>(w => w.Name == "settingPanel");

                _musicMenuButton = panel.FindWidget("music_menu_item"); ;
                _soundMenuButton = panel.FindWidget("sound_menu_item");
                _fullscreenMenuButton = panel.FindWidget("fullscreen_menu_item");

                _chatWidget = panel.FindWidget("ChatLog") as ChatWidget; ;
            }
        }
        private void _initData()
        {
			// Widgets are reset before the session lookup, so a form that closes here still shows
			// a zeroed bar.
			_clear();
			_findGuiItems();

			_session = GameCore.getSession();

			// Without a session or patrol data there is nothing to track, and the form closes
			// right after activation.
			if (null != _session && null != _session.playerData.description && null != _session.playerData.description.patrolModeData)
			{
				_addStartModeItem(_session.playerData.description.patrolModeData.startTime);
			}
			else
			{
				Close();
			}
		}

		/// <summary>
		/// startTime is not used; the start row gets an empty time string.
		/// </summary>
		private void _addStartModeItem(int startTime)
		{
			var data = new PatrolMode.StartListViewInitData();
			data.timeStr = string.Empty;
			addItem(data, true, _startItemIndex);
		}

		private void _clear()
		{
			_isFinish = false;

			_patrolTimeProgressWidget.Value = 0.0f;

			_patrolTimeTextWidget.Format("PMP_RemainTime", "0:00");
			_cancelButtonWidget.Format("PMP_Cancel");
			_infoTextWidget.Format("PMP_InfoCancel");
		}

		private void _getPatrolInfo(out int battlesCount, out int winCount, out int treasureCount)
		{
			battlesCount = 0;
			winCount = 0;
			treasureCount = 0;

			if (null != _session && null != _session.playerData &&
				null != _session.playerData.description &&
				null != _session.playerData.description.patrolModeData &&
				null != _session.playerData.description.patrolModeData.listRewards)
			{
				foreach (var patrolData in _session.playerData.description.patrolModeData.listRewards)
				{
					// Victory counts as a battle and a win, Defeat as a battle only, and
					// FoundTreasure as a treasure only; other types add nothing. For example,
					// Victory, Defeat, FoundTreasure, Victory gives 3 battles, 2 wins and 1
					// treasure.
					switch (patrolData.patrolResultType)
					{
						case SharedTypes.PatrolResultType.Victory:
							++battlesCount;
							++winCount;
							break;
							
						case SharedTypes.PatrolResultType.Defeat:
							++battlesCount;
							break;
							
						case SharedTypes.PatrolResultType.FoundTreasure:
							++treasureCount;
							break;
					}
				}
			}
		}
		#endregion
		#region send request
		private void _sendPatrolCloseRequest()
		{
			// The waiting form is shown even without a session, in which case no request is sent.
			WaitingForm.Activate();
			if (null != _session)
			{
				// The callback ignores result and status: any reply hides the waiting form and
				// closes this form.
				_session.serverLocation.patrolCloseRequest(delegate(byte result, int status)
				{
					WaitingForm.Deactivate();
					Close();
				});
			}
		}
		#endregion
		#region _updateProgress

		void _updateProgress(int currTime, int totalTime, int finishTime)
		{
			// At or past the finish time the bar is full and the text switches to the end key.
			if (currTime >= finishTime)
            {
                _patrolTimeProgressWidget.Value = 1f;
			    _patrolTimeTextWidget.Format("PMP_RemainTimeEnd");
            }
			else
			{
				int diffTime = finishTime - currTime;
				// With 5400 seconds left of a 3-hour (10800 s) patrol, hours is 1 and minutes is
				// 30, giving the text "1:30" and a bar value of 1 - 5400/10800 = 0.5.
				int hours = diffTime / (60 * 60);
				int minutes = (diffTime / 60) % 60;

				string timeStr = string.Format("{0}:{1:00}", hours, minutes);

				_patrolTimeTextWidget.Format("PMP_RemainTime", timeStr);
				_patrolTimeProgressWidget.Value = 1 - (float)diffTime / (float)totalTime;
			}
		}

		#endregion

	}
}
