using System;
using System.Collections.Generic;
using Common;
using Common.Statistics;
using Logic;
using Protocol;
using SharedTypes;
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// The conversation with an actor (an NPC of the map) that the server opens with onShowChat
	/// (ShowActorDialogTask): the actor's portrait and name, the actor's words (header) and the player's answers,
	/// one button each. An answer goes to the server as a CHAT_ANSWER message of the chat session; the server
	/// answers with the next part of the conversation (Show again) or ends it (Close). The quest answers
	/// (take the quest, hand it in...) are told to the statistics (Statistics.OnQuestEvent).
	/// </summary>
	public sealed class ActorDialogForm : Form
	{
		public const string TypeName = "ActorDialogForm";
		private const string _answerPrefix = "answer";

		private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(ActorDialogForm));

		/// <summary>
		/// The state of the quest that a conversation (ChatDataDescription.questState) or an answer
		/// (ChatAnswerDataDescription.answerState) is about, as the server numbers it.
		/// </summary>
		public enum ChatFormState
		{
			None = 0,
			QuestBegin,			// the actor offers a new quest
			QuestAccept,		// the player takes the quest
			QuestDecline,		// the player refuses it
			QuestInProgress,	// the quest is taken and not done yet
			QuestComplete,		// the quest is done and handed in
		}

		[BindWidget("actorImage")]
		private ImageWidget _actorImage = null;
		[BindWidget("actorName")]
		private RichTextWidget _actorName = null;
		[BindWidget("header")]
		private RichTextWidget _header = null;
		[BindWidget("dailyInfo")]
		private RichTextWidget _dailyInfo = null;
		[BindWidget("closeBtn")]
		private ButtonWidget _closeBtn = null;
		[BindWidget("globalCloseBtn")]
		private ButtonWidget _globalCloseBtn = null;

		/// <summary>The answer buttons of the layout ("answer1", "answer2"...), in the order of their names.</summary>
		private readonly List<ButtonWidget> _answerButtons = new List<ButtonWidget>();
		private readonly Dictionary<ButtonWidget, ChatAnswerDataDescription> _answers = new Dictionary<ButtonWidget, ChatAnswerDataDescription>();

		private ChatDataDescription _content;
		private int _chatSessionId = -1;

		public ActorDialogForm()
		{
			if (GetType() == typeof(ActorDialogForm))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Clone()
		{
			return new ActorDialogForm().Copy(this);
		}

		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);
			ButtonWidget button = theChild as ButtonWidget;
			if (button != null && button.Name != null && button.Name.StartsWith(_answerPrefix, StringComparison.Ordinal) && !_answerButtons.Contains(button))
			{
				_answerButtons.Add(button);
				_answerButtons.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
			}
		}

		#region static

		/// <summary>The open conversation (null: none).</summary>
		public static ActorDialogForm Form
		{
			get { return Manager.Singleton.FindForm(TypeName) as ActorDialogForm; }
		}

		/// <summary>Shows (or goes on with) the conversation chatSessionId.</summary>
		public static ActorDialogForm Show(ChatDataDescription content, int chatSessionId)
		{
			ActorDialogForm form = Form;
			if (form == null)
			{
				form = Manager.Singleton.ActivateForm(TypeName, true) as ActorDialogForm;
			}
			if (form == null)
			{
				_Log.Error("ActorDialogForm: create failure");
				return null;
			}
			form._init(content, chatSessionId);
			return form;
		}

		public static void Close()
		{
			if (Form != null)
			{
				Manager.Singleton.DeactivateForm(TypeName);
			}
		}

		#endregion

		/// <summary>The conversation shown (null: none).</summary>
		public ChatDataDescription content
		{
			get { return _content; }
		}

		public int chatSessionId
		{
			get { return _chatSessionId; }
		}

		public ChatFormState questState
		{
			get { return _content != null ? (ChatFormState)_content.questState : ChatFormState.None; }
		}

		private void _init(ChatDataDescription theContent, int theChatSessionId)
		{
			_content = theContent;
			_chatSessionId = theChatSessionId;

			_showActor(theContent.actorUid);

			if (_header != null)
			{
				_header.Format(theContent.header ?? string.Empty);
			}

			_answers.Clear();
			List<ChatAnswerDataDescription> answers = theContent.answers ?? new List<ChatAnswerDataDescription>();
			if (answers.Count > _answerButtons.Count)
			{
				_Log.Error("ActorDialogForm: {0} answers, the layout has {1} answer buttons", answers.Count, _answerButtons.Count);
			}
			for (int i = 0; i < _answerButtons.Count; ++i)
			{
				ButtonWidget button = _answerButtons[i];
				bool used = i < answers.Count && answers[i] != null;
				button.Visible = used;
				button.Enabled = used;
				if (used)
				{
					_answers[button] = answers[i];
					button.Format(answers[i].answerLabel ?? string.Empty);
				}
			}

			if (_closeBtn != null)
			{
				_closeBtn.Visible = !string.IsNullOrEmpty(theContent.close) || answers.Count == 0;
				if (!string.IsNullOrEmpty(theContent.close))
				{
					_closeBtn.Format(theContent.close);
				}
			}

			if (_dailyInfo != null)
			{
				_dailyInfo.Visible = theContent.showDailyQuestsRestartInfo;
				if (theContent.showDailyQuestsRestartInfo)
				{
					TimeSpan left = TimeSpan.FromSeconds(theContent.seconsToEndDay);
					_dailyInfo.Format("ADF_DailyQuestsRestart", (int)left.TotalHours, left.Minutes);
				}
			}

			if (!string.IsNullOrEmpty(theContent.voice))
			{
				Audio.SoundManager.Singleton.PlaySound(theContent.voice);
			}

			if (questState == ChatFormState.QuestBegin)
			{
				Statistics.OnQuestEvent(theContent.questUid, ChatFormState.QuestBegin);
			}
		}

		private void _showActor(uint actorUid)
		{
			LogicSession session = GameCore.getSession();
			CActor actor = (session != null && session.actorsContainer != null) ? session.actorsContainer.getActor(actorUid) : null;
			if (actor == null)
			{
				_Log.Error("ActorDialogForm: unknown actor {0}", actorUid);
				return;
			}
			if (_actorImage != null)
			{
				uint cols = 1;
				_actorImage.ImageId = actor.getActorImage(true, out cols);
				if (_actorImage.Image != null)
				{
					_actorImage.Image.Cols = cols;
				}
			}
			if (_actorName != null)
			{
				_actorName.Format(actor.nameLabel);
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			if (theEvent != ButtonEvent.Click)
			{
				return;
			}

			ChatAnswerDataDescription answer;
			if (_answers.TryGetValue(theButton, out answer))
			{
				_answer(answer);
			}
			else if (theButton == _closeBtn || theButton == _globalCloseBtn)
			{
				Manager.Singleton.DeactivateForm(this);
			}
		}

		public override void KeyDown(KeyCode key)
		{
			if (key == KeyCode.Escape)
			{
				Manager.Singleton.DeactivateForm(this);
				return;
			}
			int index = key - KeyCode.Alpha1;
			if (index >= 0 && index < _answerButtons.Count)
			{
				ChatAnswerDataDescription answer;
				if (_answers.TryGetValue(_answerButtons[index], out answer))
				{
					_answer(answer);
				}
				return;
			}
			base.KeyDown(key);
		}

		/// <summary>Sends the answer to the server (the chat session's CHAT_ANSWER message) and ends this part.</summary>
		private void _answer(ChatAnswerDataDescription answer)
		{
			ChatDataDescription content = _content;
			int sessionId = _chatSessionId;
			Manager.Singleton.DeactivateForm(this);

			LogicSession session = GameCore.getSession();
			if (session != null)
			{
				session.sendMessage((int)MESSAGES.CHAT_ANSWER, ObjectId.invalidId, answer.answerId.ToString(), sessionId);
			}
			if (content != null && answer.answerState != (int)ChatFormState.None)
			{
				Statistics.OnQuestEvent(content.questUid, (ChatFormState)answer.answerState);
			}
		}

		public override void OnDeactivate()
		{
			_answers.Clear();
			_content = null;
			_chatSessionId = -1;
			base.OnDeactivate();
		}
	}
}
