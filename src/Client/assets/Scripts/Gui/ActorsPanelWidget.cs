/*
 * Lays out actor slots in columns of actorRowLimit rows and animates every change to them.
 * setActors builds the full list (a ruby actor first if present, then actual text events, then the
 * given actors) and starts one coroutine. The coroutine slides removed slots out, adds or
 * refreshes slots in list order, moves them into the grid and finally draws accent arrows. Calls
 * that arrive while it runs only replace the pending list, and the coroutine's callback reruns
 * setActors when that list changed. Accents are rebuilt when an accented actor is read, and node
 * arrivals re-enable them for every slot.
 */
namespace Gui
{
	public class ActorsPanelWidget : Gui.AnchorWidget
	{
		public const string TypeName = "actors_row";
		
		/// <summary>
		/// One animated grid cell that owns a single actor widget of the kind matching its
		/// constructor argument, plus the accent arrow and the listener that removes that arrow.
		/// </summary>
		public class ActorSlot : Gui.MovingWidget
		{
			public ActorWidget actorWidget { get; private set; }
			public ActorAccentArrowWidget accentArrow
			{
				get
				{
					return _accentArrow;
				}
				// Before replacing the arrow, records whether the old one showed the new-quest
				// text; _showActorAccent uses this to drop a changed-progress mark for an actor
				// whose arrow last said new.
				set
				{
					if (_accentArrow != null)
						wasLastAccentNew = (_accentArrow.text == Common.TextManager.Singleton.GetText("AW_NewQuest"));
					_accentArrow = value;
				}
			}
			public bool shouldShowAccent { get; set; }
			public bool wasLastAccentNew { get; set; }
			public Gui.ButtonListener accentListener { get; set; }
		
			public ActorSlot()
			{
				actorWidget = null;
				accentArrow = null;
				shouldShowAccent = true;
				wasLastAccentNew = false;
			}
			public ActorSlot(ActorWidget.Data actorData):this()
			{
				if (actorData == null)
					throw new System.ArgumentNullException("actorData");
				
				actorWidget = new ActorWidget(actorData);
			}
			public ActorSlot(SharedTypes.RubyInfo actorData):this()
			{
				if (actorData == null)
					throw new System.ArgumentNullException("actorData");
				
				actorWidget = new RedBrilliantActorWidget(actorData);
			}

			public ActorSlot(TextEventActorWidget.TextEventActorData actorData):this()
			{
				if (actorData == null)
					throw new System.ArgumentNullException("actorData");
				
				actorWidget = new TextEventActorWidget(actorData);
			}
			
			public override void OnAddedToParent()
			{
				base.OnAddedToParent();
				
				// The actor widget is attached only once the slot itself is attached, and is
				// centered in the slot.
				AddChild(actorWidget);
				actorWidget.HorzAnchor = WidgetHorzAnchor.Center;
				actorWidget.VertAnchor = WidgetVertAnchor.Center;
			}
			
			private ActorAccentArrowWidget _accentArrow;
		}

		/// <summary>
		/// Shared by every panel; holds uids, compared against actorUid, of actors whose arrow
		/// should read as progress until the player reads them.
		/// </summary>
		private static System.Collections.Generic.List<uint> _questsWithChangedProgress = new System.Collections.Generic.List<uint>();
		/// <summary>
		/// Set on attach and cleared on detach.
		/// </summary>
		public static ActorsPanelWidget currentActorsPanelWidget = null;

		[Gui.BindAttribute("sleep_time")]	private float _sleepTime = 0.1f;			// задержка между началом перемещания слотов
		[Gui.BindAttribute("move_time")]	private float _moveTime = 0.3f;
		[Gui.BindAttribute("ease_type")]	private Easing.Type _easeType = Easing.Type.InOutSine;
		[Gui.BindAttribute("slot_height")]	private int _slotHeight;
		[Gui.BindAttribute("slot_width")]	private int _slotWidth;
		
		private System.Collections.Generic.List<ActorSlot> _slots = new System.Collections.Generic.List<ActorSlot>();
		private System.Collections.Generic.List<ActorAccentArrowWidget> _accentArrows = new System.Collections.Generic.List<ActorAccentArrowWidget>();		// что бы не отрезало границей панели, когда стрелочка её "перескакивает"
		/// <summary>
		/// _lastActors is the caller's last list, replayed by the parameterless setActors;
		/// _currentActors is non-null only while the update coroutine runs.
		/// </summary>
		private System.Collections.Generic.List<ActorWidget.Data> _lastActors;
		private System.Collections.Generic.List<ActorWidget.Data> _currentActors;
		
		public ActorsPanelWidget()
		{	
			if (this.GetType() == typeof(ActorsPanelWidget))
				Reset();
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		/// <summary>
		/// Slots whose widget or data is null are skipped; with no match the result is null.
		/// </summary>
		public ActorSlot findSlotByActorId(uint actorId)
		{
			ActorSlot res = null;
			if (_slots != null)
				res = _slots.Find(slot => slot != null && slot.actorWidget != null && slot.actorWidget.data != null && actorId == slot.actorWidget.data.actorUid);
			return res;
		}
		
		#region Overrides		
		public override void OnAddedToParent ()
		{
			base.OnAddedToParent ();
			// Pairs with the unsubscribe in OnRemovedFromParent; both assume a session exists.
			GameCore.getSession().nodeReached += _onNodeReached;
			currentActorsPanelWidget = this;
		}
		
		public override void OnRemovedFromParent ()
		{
			GameCore.getSession().nodeReached -= _onNodeReached;
			base.OnRemovedFromParent ();
			currentActorsPanelWidget = null;
		}
		#endregion
		
		/// <summary>
		/// Replays the last list, as the coroutine callback does when the pending list changed
		/// during a run.
		/// </summary>
		public void setActors()
		{
			if (_lastActors != null)
				setActors(_lastActors);
		}
		
		public void setActors(System.Collections.Generic.List<ActorWidget.Data> actors)
		{
			// The copy keeps later changes to the caller's list out of the replay.
			_lastActors = new System.Collections.Generic.List<ActorWidget.Data>(actors);
			System.Collections.Generic.List<ActorWidget.Data> data = new System.Collections.Generic.List<ActorWidget.Data>();
			var session = GameCore.getSession();
			// The ruby entry is a fresh data object on each call; slots match it by type, not by
			// uid.
			if(session.playerData.description.rubyInfo.isPresent(session.serverTime))
				data.Insert(0, new RedBrilliantActorWidget.RedBrilliantActorData());
			
			if(session.activeEvents != null)
			{
				foreach(var evt in session.activeEvents)
				{
					if(evt.isActual(session.serverTime))
						data.Add(new TextEventActorWidget.TextEventActorData(evt));
				}
			}
			
			
			data.AddRange(actors);
			
			// While a coroutine runs, a new list only replaces the pending one and no second
			// coroutine starts.
			if (_currentActors != null)
			{
				_currentActors = data;
				return;
			}
			_currentActors = data;
			// The callback compares references. If another call replaced _currentActors during the
			// run, the pending marker is cleared and setActors() reruns with _lastActors, which
			// starts a new coroutine. Example: a call with list A starts a run, and a call with B
			// arrives during it; when A's run ends, B differs from A, so B is replayed.
			System.Action<System.Collections.Generic.List<ActorWidget.Data>> SetActors = (_actors) => {
				
				bool needRepeat = (_actors != _currentActors);
				_currentActors = null;
				Goto.GotoManager.instance.onUpdateActorsPanel();
				if (needRepeat)
					setActors();
			};
			GameCore.instance.StartCoroutine(_updateActorsRoutine(_currentActors, SetActors));
		}

		private System.Collections.IEnumerator _updateActorsRoutine(System.Collections.Generic.List<ActorWidget.Data> actors, System.Action<System.Collections.Generic.List<ActorWidget.Data>> callback)
		{
			// Removal walks a snapshot because _slots changes inside the loop; the snapshot also
			// tells the second pass which special slots existed before.
			System.Collections.Generic.List<ActorSlot> slotsCache = new System.Collections.Generic.List<ActorSlot>(_slots);

			for (int i = 0; i < slotsCache.Count; i++)
			{
				ActorSlot slot = slotsCache[i];
				if (!actors.Exists(actor => {
					// Regular slots match by uid, the ruby slot matches any ruby entry, and a text
					// event slot matches an equal event, which is refreshed on the spot.
					bool found = (!(slot.actorWidget is RedBrilliantActorWidget) && !(slot.actorWidget is TextEventActorWidget)
					     && actor.actorUid == slot.actorWidget.data.actorUid)
					    || (actor is RedBrilliantActorWidget.RedBrilliantActorData && slot.actorWidget is RedBrilliantActorWidget);
					var eventActor = actor as TextEventActorWidget.TextEventActorData;
					var eventWidget = slot.actorWidget as TextEventActorWidget;
					if (eventActor != null && eventWidget != null && eventActor.isEquals(eventWidget.EventData))
					{
						found = true;
						eventWidget.update();
					}
					return found;
				}))
				{
					if (slot.accentArrow != null)
					{
						slot.accentArrow.DetachSelf();
						_accentArrows.Remove(slot.accentArrow);
						slot.accentArrow = null;
					}
					_slots.Remove(slot);
					// The slot slides left to x = -(Width + X), outside the panel, and detaches
					// when the move ends; each removal waits _sleepTime, so slots leave one after
					// another.
					slot.move(slot.Position, new Geom2d.Vector(-(Width + X), slot.Position.y), _moveTime,
					          (removed) => {
						removed.DetachSelf();
					});
					yield return new UnityEngine.WaitForSeconds(_sleepTime);
				}
			}

			TextEventActorWidget.TextEventActorData eventData = null;
			for (int i = 0; i < actors.Count; i++)
			{
				// Uses the same matching rules as the removal pass; a matched slot gets the new
				// data, which clears its read flag, and redraws.
				var slot = _slots.Find(s => 
				    (!(s.actorWidget is RedBrilliantActorWidget) && !(s.actorWidget is TextEventActorWidget)
				     && s.actorWidget.data.actorUid == actors[i].actorUid)
					|| (s.actorWidget.data is RedBrilliantActorWidget.RedBrilliantActorData && actors[i] is RedBrilliantActorWidget.RedBrilliantActorData)
					|| (s.actorWidget.data is TextEventActorWidget.TextEventActorData && actors[i] is TextEventActorWidget.TextEventActorData
				    	&& (s.actorWidget.data as TextEventActorWidget.TextEventActorData).isEquals(actors[i] as TextEventActorWidget.TextEventActorData)));
				if (slot != null)
				{
					slot.actorWidget.data = actors[i];
					slot.actorWidget.update();
				}
				else if (actors[i] is RedBrilliantActorWidget.RedBrilliantActorData)
				{
					// Ruby and event slots are created only if no such slot was in the snapshot
					// taken before removals.
					if (!slotsCache.Exists(slotItem => slotItem.actorWidget is RedBrilliantActorWidget))
					{
						var newSlot = AddChild(new ActorSlot(GameCore.getSession().playerData.description.rubyInfo));
						
						newSlot.easeType = _easeType;
						newSlot.Clip = false;
						newSlot.Width = Width;
						newSlot.Height = _slotHeight;
						// New slots start off-panel at the left, at row i, and are inserted at
						// index i so that _slots follows the list order.
						newSlot.Position = new Geom2d.Vector(-(Width + X), _slotHeight * i);
						_slots.Insert(i, newSlot);
						yield return new UnityEngine.WaitForSeconds(_sleepTime);
					}
				}
				else if (actors[i] is TextEventActorWidget.TextEventActorData)
				{
					eventData = actors[i] as TextEventActorWidget.TextEventActorData;
					if (!slotsCache.Exists(slotItem => (slotItem.actorWidget as TextEventActorWidget) != null
					                       && (slotItem.actorWidget as TextEventActorWidget).EventData.isEquals(eventData)))
					{
						var newSlot = AddChild(new ActorSlot(eventData));
						
						newSlot.easeType = _easeType;
						newSlot.Clip = false;
						newSlot.Width = Width;
						newSlot.Height = _slotHeight;
						newSlot.Position = new Geom2d.Vector(-(Width + X), _slotHeight * i);
						_slots.Insert(i, newSlot);
						
						yield return new UnityEngine.WaitForSeconds(_sleepTime);
						
						// An event marked showOnGameStart opens itself once the stored time has
						// passed and the final tutorial part is not enabled; the stored time is
						// then pushed textEventTimeout hours ahead (3600 seconds per hour), so
						// other events wait too.
						int currTime = ZENRAVIA.Server.Times.TimeManager.getUnixTime();
						var teaw = newSlot.actorWidget as TextEventActorWidget;
						if (teaw != null && eventData.showOnGameStart
						    && currTime > GameSettings.GetIntOption(GameSettings.Options.TEXT_EVENT_LAST_TIME)
						    && !TutorialManager.Singleton.Enabled(TutorialPart.FinalPart))
						{
							GameSettings.SetIntOption(GameSettings.Options.TEXT_EVENT_LAST_TIME, currTime + GameCore.getSession().baseCoefficients.textEventTimeout * 3600);
							teaw.clickSignal();
						}
					}
				}
				else
				{
					var newSlot = AddChild(new ActorSlot(actors[i]));
					
					newSlot.easeType = _easeType;
					newSlot.Clip = false;
					newSlot.Width = Width;
					newSlot.Height = _slotHeight;
					newSlot.Position = new Geom2d.Vector(-(Width + X), _slotHeight * i);
					_slots.Insert(i, newSlot);
					yield return new UnityEngine.WaitForSeconds(_sleepTime);
				}
			}

			// Up to actorRowLimit slots are laid out in their current order.
			System.Collections.Generic.List<ActorSlot> collection = _slots;
			int rowCount = (int)GameCore.getSession().baseCoefficients.actorRowLimit;
			if (_slots.Count > rowCount)
			{
				// Otherwise the order is rebuilt: the ruby slot first, then regular actors, then
				// text events split between the head of the first column and the head of the
				// second.
				collection = new System.Collections.Generic.List<ActorSlot>();
				bool isRedBrilliantHere = false;
				foreach (var item in _slots)
				{
					if (item.actorWidget is RedBrilliantActorWidget)
					{
						isRedBrilliantHere = true;
						collection.Add(item);
					}
				}
				foreach (var item in _slots)
				{
					if (!(item.actorWidget is RedBrilliantActorWidget) && !(item.actorWidget is TextEventActorWidget))
						collection.Add(item);
				}

				// textEventCount counts the ruby slot as one more event, and addedTextEventCount
				// starts with it, so the ruby slot plus the first half (rounded up) fill the
				// front. Later events go to index rowCount, after null padding if the list is
				// shorter; each is inserted at that same index, so they end up in reverse order.
				int textEventCount = _slots.Count - collection.Count + (isRedBrilliantHere ? 1 : 0);
				int addedTextEventCount = isRedBrilliantHere ? 1 : 0;
				foreach (var item in _slots)
				{
					if (item.actorWidget is TextEventActorWidget)
					{
						if (addedTextEventCount < (textEventCount + 1) / 2)
						{
							collection.Insert(isRedBrilliantHere ? 1 : 0, item);
						}
						else
						{
							while (collection.Count < rowCount)
								collection.Add(null);
							collection.Insert(rowCount, item);
						}
						addedTextEventCount++;
					}
				}

				// An odd count adds one empty cell. Example with rowCount 4, regular actors r1..r6
				// and events e1..e3: the columns become e2,e1,r1,r2 | e3,empty,r3,r4 | r5,r6.
				if (textEventCount % 2 == 1)
					collection.Insert(rowCount + textEventCount / 2, null);
			}

			for (int i = 0; i < collection.Count; i++)
			{
				if (collection[i] == null)
					continue;

				// Index i maps to column i / rowCount and row i % rowCount; with 4 rows, index 5
				// is column 1, row 1. Null cells are skipped but still take up a position.
				int column = i / rowCount;
				int row = i % rowCount;
				collection[i].move(collection[i].Position, new Geom2d.Vector(_slotWidth * column, _slotHeight * row), _moveTime,
				                   (showed) => {
					// When the tutorial waits for a named actor widget, that widget's arrival in
					// place advances the tutorial.
					if (TutorialManager.Singleton.Started && TutorialBlockerForm.WaitForWidgetName != string.Empty)
					{
						if (showed.FindWidget<ActorWidget>(actorItem => actorItem.Name == TutorialBlockerForm.WaitForWidgetName) != null)
							TutorialManager.Singleton.ShowNext();
					}
				});
				yield return new UnityEngine.WaitForSeconds(_sleepTime);
			}

			_showActorAccent(collection);
			// The callback runs only after every move has been started and the accents are drawn.
			callback(actors);
		}
		
		/// <summary>
		/// Rebuilds every accent arrow from scratch: old arrows are detached and old listeners
		/// removed before any new ones are added.
		/// </summary>
		private void _showActorAccent(System.Collections.Generic.List<ActorSlot> collection)
		{
			foreach (var item in _accentArrows)
			{
				if (item != null)
					item.DetachSelf();
			}
			_accentArrows.Clear();
			
			foreach (var item in collection)
			{
				if (item != null)
				{
					item.accentArrow = null;
					if (item.accentListener != null && item.actorWidget != null)
						item.actorWidget.actorButton.Listener -= item.accentListener;
					item.accentListener = null;
				}
			}

			int lastNewActorId = -1;
			int rowLimit = (int)GameCore.getSession().baseCoefficients.actorRowLimit;
			for (int i = 0; i < collection.Count; ++i)
			{
				// Empty cells, ruby slots and text event slots never get an accent.
				if (collection[i] == null || collection[i].actorWidget is TextEventActorWidget || collection[i].actorWidget is RedBrilliantActorWidget)
					continue;

				bool isChangedProgress = false;
				uint changedQuest = 0;
				for (var j = 0; j < _questsWithChangedProgress.Count; j++)
				{
					if (_questsWithChangedProgress[j] == collection[i].actorWidget.data.actorUid)
					{
						isChangedProgress = true;
						changedQuest = _questsWithChangedProgress[j];
						break;
					}
				}
				// A changed-progress mark is dropped when the quest is in progress and the slot's
				// last arrow said new.
				if (isChangedProgress
				    && collection[i].actorWidget.data.questState == ActorWidget.Data.QuestState.InProgress
				    && collection[i].wasLastAccentNew)
				{
					isChangedProgress = false;
					_questsWithChangedProgress.Remove(changedQuest);
				}

				// An accent is wanted for marked actors, for slots still flagged to show one, or
				// for completed quests, but never while the tutorial runs; otherwise, a slot with
				// a new quest is remembered as having had a new accent.
				if ((isChangedProgress || collection[i].shouldShowAccent
				    || collection[i].actorWidget.data.questState == ActorWidget.Data.QuestState.Completed)
				    && !TutorialManager.Singleton.Started)
				{
					var slot = collection[i];
					var actorWidget = collection[i].actorWidget;
					if (actorWidget != null)
					{
						Gui.ButtonListener onActorButtonEvent = null;
						// The listener reacts to any button event but acts only once the actor is
						// read (set by the click handler) or the panel is detached; it then stops
						// accenting this slot, clears its mark and rebuilds all arrows.
						actorWidget.actorButton.Listener += onActorButtonEvent = (b, e, p) => {
							if (actorWidget.data.isReaded || this.Parent == null)
							{
								actorWidget.actorButton.Listener -= onActorButtonEvent;
								slot.shouldShowAccent = false;
								if (isChangedProgress)
									_questsWithChangedProgress.Remove(changedQuest);
								_showActorAccent(collection);
							}
						};
						
						slot.accentListener = onActorButtonEvent;
						var maxColumnId = (int)GameCore.getSession().baseCoefficients.actorRowLimit;
						var columnId = i / maxColumnId;
						var rowId = i % maxColumnId;
						slot.accentArrow = AddChild(new ActorAccentArrowWidget());
						// The arrow sits just right of the slot's column and is centered
						// vertically in its row.
						slot.accentArrow.Position = new Geom2d.Vector(_slotWidth * (1 + columnId),
						                                              _slotHeight * rowId + (_slotHeight - slot.accentArrow.Height) / 2);
						// Only one new-quest arrow survives: the one with the smallest y, or the
						// one further right when rows are equal; the previous holder loses its
						// arrow.
						if (actorWidget.data.questState == ActorWidget.Data.QuestState.New)
						{
							var iPosition = new Geom2d.Vector(_slotWidth * (i / rowLimit), _slotHeight * (i % rowLimit));
							var lastNewPosition = new Geom2d.Vector(_slotWidth * (lastNewActorId / rowLimit), _slotHeight * (lastNewActorId % rowLimit));
							if (lastNewActorId == -1 || iPosition.y < lastNewPosition.y || (iPosition.y == lastNewPosition.y && iPosition.x > lastNewPosition.x))
							{
								if (lastNewActorId != -1)
								{
									_accentArrows.Remove(collection[lastNewActorId].accentArrow);
									collection[lastNewActorId].accentArrow.DetachSelf();
									collection[lastNewActorId].accentArrow = null;
								}
								slot.accentArrow.text = Common.TextManager.Singleton.GetText("AW_NewQuest");
								lastNewActorId = i;
							}
							else
							{
								slot.accentArrow.DetachSelf();
								slot.accentArrow = null;
							}
						}
						else if (actorWidget.data.questState == ActorWidget.Data.QuestState.Completed)
						{
							slot.accentArrow.text = Common.TextManager.Singleton.GetText("AW_CompletedQuest");
						}
						else if (isChangedProgress && actorWidget.data.questState == ActorWidget.Data.QuestState.InProgress)
						{
							slot.accentArrow.text = Common.TextManager.Singleton.GetText("AW_Progress");
						}
						else
						{
							// Any other state gets no arrow.
							slot.accentArrow.DetachSelf();
							slot.accentArrow = null;
						}

						// Two arrows with the same Y conflict, and only the first one found is
						// compared. New beats completed, which beats progress; on a tie the arrow
						// further right stays, and at equal X the existing one stays.
						if (slot.accentArrow != null)
						{
							var progressText = Common.TextManager.Singleton.GetText("AW_Progress");
							var completedText = Common.TextManager.Singleton.GetText("AW_CompletedQuest");
							foreach (var item in collection)
							{
								if (item != null && item != slot && item.accentArrow != null && item.accentArrow.Y == slot.accentArrow.Y)
								{
									var priority1 = (item.accentArrow.text == progressText ? 0 : (item.accentArrow.text == completedText ? 1 : 2));
									var priority2 = (slot.accentArrow.text == progressText ? 0 : (slot.accentArrow.text == completedText ? 1 : 2));
									if (priority2 > priority1 || (priority2 == priority1 && item.accentArrow.X < slot.accentArrow.X))
									{
										_accentArrows.Remove(item.accentArrow);
										item.accentArrow.DetachSelf();
										item.accentArrow = null;
									}
									else
									{
										slot.accentArrow.DetachSelf();
										slot.accentArrow = null;
									}
									break;
								}
							}

							// Only surviving arrows are tracked, so the next rebuild can detach
							// them.
							if (slot.accentArrow != null)
								_accentArrows.Add(slot.accentArrow);
						}
					}
				}
				else if (collection[i].actorWidget.data.questState == ActorWidget.Data.QuestState.New)
				{
					collection[i].wasLastAccentNew = true;
				}
			}
		}
		
		/// <summary>
		/// Any node arrival re-enables the accent of every slot; it shows at the next accent
		/// rebuild.
		/// </summary>
		private void _onNodeReached(Logic.NodeDescription node)
		{
			foreach (var item in _slots)
			{
				if (item != null)
					item.shouldShowAccent = true;
			}
		}

		public static void addQuestWithChangedProgress(uint quest)
		{
			// Adding the same uid twice has no effect.
			if (!_questsWithChangedProgress.Contains(quest))
				_questsWithChangedProgress.Add(quest);
		}
	}
}
