/*
 * Shows one quest-giving actor as a clickable button, decorated with its quest type, its quest
 * state and a cooldown countdown. The widget wires its click handler once, on first attach, and
 * redraws everything from its Data object through update(). A click either sends a message for the
 * actor at once, when the player already stands on the actor's node, or asks the player to travel
 * there and sends it after the next node-reached event. Read flags live in one static set keyed by
 * actor uid, so every Data for the same actor shares them.
 */
namespace Gui
{
	public class ActorWidget : CustomWidget
	{
		public const string TypeName = "actor";

		public class Data
		{
			public enum QuestState
			{
				Invalid		= -1,
				Normal		= 0,	// Обычное поведение или завершение
				New			= 1,	// Новый квест
				InProgress	= 2,	// В процессе выполнения
				Completed   = 3,	// Готов к сдаче
			}

			public enum QuestType
			{
				Invalid = -1,
				Story	= 0,		// Сюжетный квест
				Normal	= 1,		// Обычное задание
				Dialy   = 2,		//Повторяющие задания (раз в 24ч)
			}


			/// <summary>
			/// Shared by all Data instances; two Data objects with the same actorUid report and
			/// change the same read flag.
			/// </summary>
			private static System.Collections.Generic.HashSet<uint> _ReadedActors = new System.Collections.Generic.HashSet<uint>();

			public uint actorUid { get; set; }
			public QuestType questType { get; set; }
			public QuestState questState { get; set; }
			public Logic.CQuest.DifficultyType questDifficulty { get; set; }
			public uint cooldown { get; set; }
			public uint nodeId { get; set; }
			/// <summary>
			/// Setting true adds the uid and false removes it; repeated adds or removes of the same
			/// uid leave the set unchanged.
			/// </summary>
			public bool isReaded
			{
				get { return _ReadedActors.Contains(actorUid); }
				set
				{
					if (value)
						_ReadedActors.Add(actorUid);
					else
						_ReadedActors.Remove(actorUid);
				}
			}

			/// <summary>
			/// questType and questState start as Invalid, which makes updateDecorators hide the
			/// state icon.
			/// </summary>
			public Data()
			{
				actorUid = 0;
				questType = QuestType.Invalid;
				questState = QuestState.Invalid;
				cooldown = 0;
				nodeId = uint.MaxValue;
			}
		}

		private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ActorWidget));

		[Gui.BindWidget("actor_button")]	private ButtonWidget _actorButton;
		[Gui.BindWidget("quest_type")]		private ImageWidget _questTypeBorder;
		[Gui.BindWidget("story_quest_icon")]	private ImageWidget _storyQuestIcon;
		[Gui.BindWidget("dialy_quest_icon")]	private ImageWidget _dialyQuestIcon;
		[Gui.BindWidget("quest_state_icon")]private ImageWidget _questState;
		[Gui.BindWidget("quest_cooldown_panel")]private Widget _cooldownPanel;
		[Gui.BindWidget("quest_cooldown_text")]	private RichTextWidget _cooldownPanelText;

		private Data _data = new Data();
		private bool _isInitialized = false;

		public ButtonWidget actorButton { get { return _actorButton; } }
		/// <summary>
		/// Assigning non-null Data clears the read flag for its actorUid, so handing a widget fresh
		/// data (as the panel does on every refresh) marks that actor unread again until it is
		/// clicked.
		/// </summary>
		public Data data 
		{
			get { return _data; }
			set 
			{
				_data = value;
				if (_data != null)
					data.isReaded = false;
			}
		}
		
		public ActorWidget()
		{
			data = new Data();
			// Reset runs here only for the exact type; derived widgets skip it in this
			// constructor.
			if (this.GetType() == typeof(ActorWidget))
				Reset();
		}

		public ActorWidget(uint actorUid,Data.QuestState questState,Data.QuestType questType):this()
		{
			data.actorUid = actorUid;
			data.questState = questState;
			data.questType = questType;
		}

		public ActorWidget(Data actorWidgetData) : this()
		{
			data = actorWidgetData;
			// The name is built from the uid, which lets other code find this widget by name, such
			// as the panel's tutorial check.
			Name = "actor_task_" + actorWidgetData.actorUid;
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void OnAddedToParent ()
		{
			base.OnAddedToParent ();
			// Initialization and the first redraw wait until the widget is attached, and
			// initialize's flag keeps the click listener from being added twice if the widget is
			// attached again.
			initialize();
			update();
		}

		public override void OnTick ()
		{
			base.OnTick ();
			// Cooldown counts down one unit per tick and stops at zero instead of wrapping the
			// unsigned value.
			if (data.cooldown > 0)
				data.cooldown--;
			updateCooldown();
		}

		protected virtual void initialize()
		{
			if (_isInitialized)
				return;
			_actorButton.Listener += _actorClicked;
			_isInitialized = true;
		}

		public virtual void update()
		{
			updateActor();
			updateDecorators();
			updateCooldown();
		}

		protected void updateDecorators()
		{
			var session = GameCore.getSession();
			if (session == null)
				return;
			
			bool isStory = data.questType == Data.QuestType.Story;
			bool isDialy = data.questType == Data.QuestType.Dialy;
			
			// The enum value is used directly as the frame index: Story 0, Normal 1, Dialy 2.
			_questTypeBorder.ImageFrame = (uint)data.questType;
			// Type icons are hidden while a cooldown runs, so only the cooldown panel shows.
			_storyQuestIcon.Visible = data.cooldown == 0 && isStory;
			_dialyQuestIcon.Visible = data.cooldown == 0 && isDialy;
			
			bool isNewQuest = (data.questState == Data.QuestState.New);
			bool isQuestCompleted = (data.questState == Data.QuestState.Completed);
			bool isQuestInProgress = (data.questState == Data.QuestState.InProgress);
			// Only New, InProgress and Completed show the state icon; Normal and Invalid hide it,
			// so the final else branch matters only for Completed.
			_questState.Visible = isNewQuest || isQuestCompleted || isQuestInProgress;

			if (isNewQuest)
			{
				Logic.CQuest.DifficultyType maxDiff = Logic.CQuest.DifficultyType.Easy;
				var quests = new System.Collections.Generic.List<Logic.CQuest>(session.questTemplates.FindAll(quest => (quest.ActorUID == data.actorUid)));
				if (quests != null && quests.Count > 0)
				{
					uint playerLvl = session.playerData.description.level;					
					foreach (var quest in quests)
					{
						if (quest != null)
						{
							Logic.CQuest.DifficultyType diff = quest.getRelativeDifficulty(playerLvl);
							if (diff > maxDiff)
								maxDiff = diff;
						}
					}
				}
				// The image id ends with the difficulty enum's name, e.g. questStateNewEasy when
				// questDifficulty is Easy.
				_questState.ImageId = "questStateNew" + data.questDifficulty;
			}
			else if (isQuestInProgress)
			{
				_questState.ImageId = "questStateInProgress";
			}
			else
			{
				_questState.ImageId = "questStateCompleted";
			}
		}

		protected void updateCooldown()
		{
			if (_cooldownPanel == null)
				return;
			
			// A zero cooldown hides the panel and skips the text work.
			_cooldownPanel.Visible = (data.cooldown != 0);
			if (!_cooldownPanel.Visible)
				return;
			
			// Adding 59 seconds rounds partial minutes up: 61 seconds becomes 120, two whole
			// minutes past originTime. Hour and Minute are then read as clock fields of that
			// moment.
			System.DateTime endTime = ZENRAVIA.Server.Times.TimeManager.originTime.AddSeconds((int)(data.cooldown + 59));
			int hours = endTime.Hour;
			int minutes = endTime.Minute;
			// Leftover minutes round the hour count up, so when endTime reads 1:20 the text shows
			// 2 hours; with zero hours only the minutes are shown.
			if (hours > 0 && minutes > 0)
				hours++;
			string cooldownText = Common.TextManager.Singleton.ParseAndFormat(
				hours > 0 ? (string)"AW_CooldownHours" : (string)"AW_CooldownMinutes",
				hours > 0 ? hours.ToString() : minutes.ToString());
			
			_cooldownPanelText.Text = cooldownText;
		}

		protected void updateActor()
		{
			var session = GameCore.getSession();
			if (session == null)
				return;
			
			// Without a session or a known actor, the button keeps its previous image and tooltip.
			Logic.CActor actor = session.actorsContainer.getActor(data.actorUid);
			if (actor == null)
				return;
			
			uint imgCols = 1;
			// imgCols starts at 1 but is overwritten by the out argument.
			string imgId = actor.getActorImage(true, out imgCols);
			
			_actorButton.ImageId = imgId;
			_actorButton.Image.Cols = imgCols;
			_actorButton.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("AP_ActorTooltip", actor.nameLabel, actor.descLabel);
		}

		private void _actorClicked(ButtonWidget theButton, Gui.ButtonEvent theEvent, object theParam)
		{
			// Non-click button events are ignored. The Goto manager is told about the click before
			// any session check.
			if (theEvent != ButtonEvent.Click)
				return;
			Goto.GotoManager.instance.onClickActorButton (data.actorUid);

			Logic.LogicSession session = GameCore.getSession();
			if (session == null)
				return;

			Logic.NodeDescription actorNode = session.location.nodes.getNodeInfo(data.nodeId);
			// Nothing more happens while a battle start is pending, or when the current node or
			// the actor's node is unknown.
			if(!session.waitingForStartBattle
				&& session.location.currentNode != null
				&& actorNode != null)
			{
				Protocol.ObjectId objId = Protocol.ObjectId.getObjectIdByMobUid(actorNode.uid);
				string stringData = data.actorUid.ToString();
				// Completed quests stay unread, so the panel's accent listener, which waits for
				// isReaded, keeps their arrow.
				if (data.questState != Data.QuestState.Completed)
					data.isReaded = true;

				bool areNodesNotNull = session.location.currentNode != null && actorNode != null;
				// Standing on the actor's node sends message 6 at once, with the actor uid as
				// text.
				if (areNodesNotNull && actorNode.uid == session.location.currentNode.uid)
				{
					session.sendMessage(6,
						objId, stringData, 0);
				}
				else if (areNodesNotNull)
				{
					// Otherwise a path must exist; a missing path is logged and the click ends
					// without a dialog.
					var path = session.location.graph.makePath(session.location.currentNode.uid, actorNode.uid, session.location);
					if (path == null)
					{
						_log.Error("ActorWidget._actorClicked(): can't find path between nodes, srcNodeId={0}, dstNodeId={1}", 
							session.location.currentNode.uid, actorNode.uid);
						return;
					}

					var mbTask = new Logic.InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess,
					(button,form) => {
						Goto.GotoManager.instance.onCloseMessageBox(form, button);
						if (button == InfoMessageForm.InfoButton.Yes)
						{
							// The handler removes itself on its first call, so after the player
							// confirms it fires at most once, on the next nodeReached event, and
							// sends the same message as the direct case.
							System.Action<Logic.NodeDescription> onNodeReached = null;
							session.nodeReached += onNodeReached = (nodes) => {
								session.nodeReached -= onNodeReached;
								session.sendMessage(6, objId, stringData, 0);
							};
							
							session.location.tryNodeSelect(actorNode.uid, false);
						}
					});
					mbTask.setTitle("MT_WalkToNodTitle");
					mbTask.setText("AW_TravelToNodeText", actorNode.label);
					// The dialog is queued as a session task instead of being shown directly.
					session.addTask(mbTask);
				}
			}
		}
	}
}
