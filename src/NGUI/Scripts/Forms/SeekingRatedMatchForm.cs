/*
 * Shown while the player waits in the rated PvP matchmaking pool. show activates the form,
 * registers it on the session, clears tryRejoinToPvPPool and subscribes onStartBattleFailed. close
 * undoes the subscription and the session reference before deactivating. Every OnUpdate refreshes
 * the estimated wait, the elapsed time and the pool size. Escape or the seek button sets
 * _waitLeavePvPPool and asks the session to leave the pool. The form closes when startBattleFailed
 * fires.
 */
using System;
using UnityEngine;
using Logic;
using SharedTypes;
using ZENRAVIAClient.UnityClient;

namespace Gui
{
	public sealed class SeekingRatedMatchForm : Form
	{
		public const string TypeName = "SeekingRatedMatchForm";

		[BindWidget("playersInPvPPoolText")]
		private RichTextWidget		_playersInPvPPoolText;
		[BindWidget("timeToFindText")]
		private RichTextWidget		_timeToFindText;
		[BindWidget("timeConsumedText")]
		private RichTextWidget		_timeConsumedText;
		[BindWidget("seekRatedMatchBtn")]
		private ButtonWidget		_seekRatedMatchBtn;

		private float				_seekStartedTime;
		/// <summary>
		/// Set once a leave is requested and never cleared here. While set, the elapsed time is
		/// hidden and the button disabled.
		/// </summary>
		private bool				_waitLeavePvPPool;

		public		SeekingRatedMatchForm()
		{
			Reset();
			// Elapsed time is measured from construction with real time, so Unity's time scale
			// does not affect it.
			_seekStartedTime	= Time.realtimeSinceStartup;
		}

		public static SeekingRatedMatchForm show()
		{
			SeekingRatedMatchForm	result = Manager.Singleton.ActivateForm(TypeName, true) as SeekingRatedMatchForm;
			if (result != null)
			{
				LogicSession	session = GameCore.getSession() as LogicSession;
				if(session!=null)
				{
					session.seekingRatedMatchForm = result;
					session.tryRejoinToPvPPool = false;
					session.startBattleFailed += result.onStartBattleFailed;
				}
			}
			return result;
		}

		public void close()
		{
			LogicSession	session = GameCore.getSession() as LogicSession;
			if (session != null)
			{
				session.startBattleFailed -= onStartBattleFailed;
				session.seekingRatedMatchForm = null;
			}
			Manager.Singleton.DeactivateForm(this.GetTypeName());
		}

		public override void OnActivate()
		{
			base.OnActivate();
			// Shows zero elapsed time at once, before the first update.
			_timeConsumedText.Format(0, 0);
		}


		
		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			update();
		}

		public void update()
		{
			LogicSession	session = GameCore.getSession() as LogicSession;

			if (_timeToFindText != null && session != null)
			{
				if (session.matchMakerStats == null)
				{
					_timeToFindText.TextId = "AS_FindOpponent_TimeToFindChecking";
				}
				else
				{
					// Seven minutes is shown until the server reports a positive average seek
					// time.
					System.TimeSpan		timeSpan = new System.TimeSpan(0, 7, 0);
					if (session.matchMakerStats.avrSeekTime > float.Epsilon)
					{
						// Example: an average of 83.4 gives (int)84.4 = 84 seconds, shown as
						// minutes 1 and seconds "24".
						timeSpan = new System.TimeSpan(0, 0, (int)(session.matchMakerStats.avrSeekTime + 1));
					}
					_timeToFindText.TextId = "AS_FindOpponent_TimeToFind";
					_timeToFindText.Format(timeSpan.Minutes, timeSpan.Seconds.ToString("D2"));
				}
			}

			if (_timeConsumedText != null)
			{
				_timeConsumedText.Visible = !_waitLeavePvPPool;
				if (_timeConsumedText.Visible)
				{
					float					consumedTime = Time.realtimeSinceStartup - _seekStartedTime;
					// Example: 125.7 seconds truncates to 125, shown as minutes 2 and seconds
					// "05".
					System.TimeSpan			timeSpan = new System.TimeSpan(0, 0, (int)(consumedTime));
					_timeConsumedText.Format(timeSpan.Minutes, timeSpan.Seconds.ToString("D2"));
				}
			}

			if (_playersInPvPPoolText != null && session != null && session.matchMakerStats != null)
			{
				// Below five players on the server, a text saying the count is unknown is shown
				// instead of the number.
				if(session.matchMakerStats.playersOnServer < 5)
				{
					_playersInPvPPoolText.Format(Common.TextManager.Singleton.GetText("AS_FindOpponent_PlayersInPvPPoolUnknown"));
				}
				else
				{
					_playersInPvPPoolText.Format(session.matchMakerStats.playersOnServer);
				}
				_playersInPvPPoolText.Visible = true;
			}

			if (_seekRatedMatchBtn != null)
			{
				_seekRatedMatchBtn.Enabled = !_waitLeavePvPPool;
			}

		}


		public override System.String GetTypeName() { return TypeName; }

		public override void KeyDown(UnityEngine.KeyCode key)
		{

			switch (key)
			{
			
			case KeyCode.Escape:
				// The flag is set before stopWaiting so the update inside it already shows the
				// leaving state. The seek button does the same.
				_waitLeavePvPPool = true;
				stopWaiting();
				break;
			
			default:
				base.KeyDown(key);
				break;
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, System.Object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			
			switch(theEvent)
			{
			case ButtonEvent.Click:
				
				if (_seekRatedMatchBtn == theButton)
				{
					_waitLeavePvPPool = true;
					stopWaiting();
				}
				break;
			}
		}

		public void stopWaiting()
		{
			LogicSession	session = GameCore.getSession() as LogicSession;

			if (session != null)
			{
				// Refreshes the display with the leaving state before the session leaves the pool.
				update();
				session.leavePvPPool();
			}
		}

		public void onStartBattleFailed(BattleStartErrorCodes errorCode)
		{
			LogicSession	session = GameCore.getSession() as LogicSession;
			
			// Rejoining is cleared only if the player asked to leave. The form closes on any start
			// failure.
			if (session != null && _waitLeavePvPPool)
			{
				session.tryRejoinToPvPPool = false;
			}
			close();
		}
	}
}
