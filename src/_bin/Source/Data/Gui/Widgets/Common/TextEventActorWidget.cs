/*
 * Shows an actor icon for a timed text event: a button image chosen by event type, an optional
 * timer row, and a time-left text refreshed every frame. Event details live in the nested
 * TextEventActorData. It derives image ids, text keys, button actions and time-left strings from a
 * TextEventInfoSimple. A click loads the event's plank image through a shared caching loader and
 * then opens TextEventForm. Each OnUpdate also checks the event against the session's server time.
 * When the event is no longer current, it asks the current actors panel to rebuild its actors.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using Common;




namespace Gui

{

	public class TextEventActorWidget : ActorWidget

	{

		// public constant for TextEventActorWidget

		public new const string TypeName = "TextEventActor";



		private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(TextEventActorWidget));

		#region  Attributes

		/// <summary>
		/// The three bound children are used without null checks in update and _updateText, so the
		/// layout must provide all of them.
		/// </summary>
		[BindWidgetAttribute("actorButton")] protected ButtonWidget _actorButton=null;

		[BindWidgetAttribute("timeLeft")] protected RichTextWidget  _timeLeft=null;

		[BindWidgetAttribute("timer")] protected Widget _timer=null;

		#endregion



		#region Constructor

		public TextEventActorWidget()

		{

			if ( GetType() == typeof( TextEventActorWidget ) ) Reset();

		} //TextEventActorWidget



		public TextEventActorWidget(TextEventActorData actorData)

			: base(actorData)

		{

			if (GetType() == typeof(TextEventActorWidget)) Reset();



			

		} //TextEventActorWidget

		#endregion



		#region Properties

		/// <summary>
		/// Returns null when no data is set. It throws when data is of another type, so callers get
		/// either a typed instance or an exception.
		/// </summary>
		public TextEventActorData EventData

		{ 

			get 

			{ 

				TextEventActorData data = this.data as TextEventActorData; 

				

				if(data == null && this.data != null)

				{

					throw new Exception(string.Format("data not valid type ({0})", this.data.GetType()));

				}



				return data;

			}

		}		

		#endregion



		#region Overrides

		public override string GetTypeName() { return TypeName; }



		/// <summary>
		/// Only the incoming event info is copied into the existing data object. The visuals are
		/// then refreshed from it.
		/// </summary>
		public new void update(TextEventActorData data)

		{

			EventData.updateData(data.textEventInfoSimple);

			update();

		}

		public override void update()

		{

			_actorButton.ImageId = EventData.actorImageId;

			// The bottom edge moves by the timer's height only when the timer's visibility
			// actually changes, so repeated updates do not resize the widget again. Example: with
			// a timer height of 20, a bottom of 100 becomes 120 when shown and 100 again when
			// hidden.
			if (_timer.Visible != EventData.showTimer)

			{

				_timer.Visible = EventData.showTimer;

				if (_timer.Visible)

				{

					mRect.pt11.y += _timer.Rect.Height;

				}

				else

				{

					mRect.pt11.y -= _timer.Rect.Height;

				}

				Invalidate();

			}



			_updateText();

		}



		protected override void initialize()

		{

			



		}



		protected void _updateText()

		{

			_timeLeft.Format(EventData.timeLeft);



		}



		public override void OnBindWidget(Widget theChild)

		{

			base.OnBindWidget(theChild);

			// Every bound ButtonWidget child gets the click listener and, when possible, a
			// tooltip.
			if(theChild is ButtonWidget)

			{

				ButtonWidget button = theChild as ButtonWidget;

				button.Listener += delegate(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)

				{

					if (theEvent == ButtonEvent.Click)

					{

						clickSignal();

					}

				};



				#region SetTooltip

				// EventData can still be null at bind time, and then no tooltip is set. Event
				// types without a case here, such as TreasureHunt, also leave the tooltip
				// unchanged.
				if (EventData != null)

				{

					string toolTipTextId = string.Empty;

					switch(EventData.textEventInfoSimple.eventType)

					{

						case SharedTypes.TextEventType.Sale:

						{

							toolTipTextId = "TEFT_Tooltip_Sale";

							break;

						}

						case SharedTypes.TextEventType.Tournament:

						{

							toolTipTextId = "TEFT_Tooltip_Tournament";

							break;

						}

						case SharedTypes.TextEventType.Christmas:

						{

							toolTipTextId = "TEFT_Tooltip_Christmas";

							break;

						}

						case SharedTypes.TextEventType.Halloween:

						{

							toolTipTextId = "TEFT_Tooltip_Halloween";

							break;

						}

						case SharedTypes.TextEventType.ValentinesDay:

						{

							toolTipTextId = "TEFT_Tooltip_ValentinesDay";

							break;

						}

						case SharedTypes.TextEventType.Advertisement:

						{

							toolTipTextId = "TEFT_Tooltip_Advertisement";

							break;

						}

					}



					if(toolTipTextId != string.Empty)

					{

						button.TooltipText = toolTipTextId;

					}

				}

				#endregion

			}

		}



		public void clickSignal()

		{

			// The form opens only after the load finishes. That happens at once on a cache hit, or
			// after the download coroutine. The loader also calls back with a null image when the
			// download fails, so the form opens either way.
			TextEventActorData.imageLoader.load(EventData.formPlankId, (Graphics.Image image) =>

			{

				TextEventForm.show(this);

			});

		}



		public override void OnUpdate(float theDelta)

		{

			base.OnUpdate(theDelta);

			_updateText();



			// Checked every frame. While the event is not current, setActors is called on each
			// update that reaches this line.
			if (!EventData.textEventInfoSimple.isActual(GameCore.getSession().serverTime) && ActorsPanelWidget.currentActorsPanelWidget != null)

			{

				ActorsPanelWidget.currentActorsPanelWidget.setActors();

			}

		}

		#endregion

		#region Вложенный класс - внутренние данные виджета.

		public class TextEventActorData : ActorWidget.Data

		{

			#region Фиеьды

			protected SharedTypes.TextEventInfoSimple _textEventInfoSimple;



			#endregion



			#region Конструкторы

			public TextEventActorData(SharedTypes.TextEventInfoSimple textEventInfoSimple)

			{



				// The quest fields are filled with invalid or zero values. nodeId uses
				// UInt32.MaxValue, the same value _getPveNodeUID returns when no node is found.
				actorUid = 0;

				questType = QuestType.Invalid;

				questState = QuestState.Invalid;

				cooldown = 0;

				nodeId = UInt32.MaxValue;



				_textEventInfoSimple = textEventInfoSimple;

			}

			



			#endregion



			#region Свойства

			public SharedTypes.TextEventInfoSimple textEventInfoSimple { get { return _textEventInfoSimple;}}



			public void updateData(SharedTypes.TextEventInfoSimple textEventInfoSimple)

			{

				_textEventInfoSimple = textEventInfoSimple;

			}



			/// <summary>
			/// Two data objects count as the same event when their eventId values match. No other
			/// field is compared.
			/// </summary>
			public bool isEquals(TextEventActorData obj)

			{

				return obj._textEventInfoSimple.eventId == _textEventInfoSimple.eventId;

				

			}



			/// <summary>
			/// Returns true only when every listed field, including eventId, is equal in both
			/// objects.
			/// </summary>
			public bool isChanged(TextEventActorData obj)

			{

				return

				obj._textEventInfoSimple.eventType == _textEventInfoSimple.eventType &&

				obj._textEventInfoSimple.start == _textEventInfoSimple.start &&

				obj._textEventInfoSimple.end == _textEventInfoSimple.end &&

				obj._textEventInfoSimple.buttonType == _textEventInfoSimple.buttonType &&

				obj._textEventInfoSimple.url == _textEventInfoSimple.url &&

				obj._textEventInfoSimple.image == _textEventInfoSimple.image &&

				obj._textEventInfoSimple.showTime == _textEventInfoSimple.showTime &&

				obj._textEventInfoSimple.showOnGameStart == _textEventInfoSimple.showOnGameStart &&

				obj._textEventInfoSimple.eventId == _textEventInfoSimple.eventId;

			}



			public string timeLeft

			{

				get

				{

					// The largest non-zero unit picks the text key and the two numbers. Example: 1
					// day 5 h gives TimeLeftDay with (1,5). 3 h 10 min gives TimeLeftHours with
					// (3,10). 45 min 20 s gives TimeLeftMinutes with (45,20). After the end time
					// the difference is negative, so the minutes branch is used with values of
					// zero or below.
					TimeSpan difference = _textEventInfoSimple.end - GameCore.getSession().serverTime;

					string timeLeftStr = string.Empty;

					List<object> contaynerToFormat = new List<object>();

					if (difference.Days > 0)

					{

						timeLeftStr = "TEFT_TimeLeftDay";

						contaynerToFormat.Add(difference.Days);

						contaynerToFormat.Add(difference.Hours);

					}

					else if (difference.Hours > 0)

					{

						timeLeftStr = "TEFT_TimeLeftHours";

						contaynerToFormat.Add(difference.Hours);

						contaynerToFormat.Add(difference.Minutes);

					}

					else

					{

						timeLeftStr = "TEFT_TimeLeftMinutes";

						contaynerToFormat.Add(difference.Minutes);

						contaynerToFormat.Add(difference.Seconds);

					}



					timeLeftStr = TextManager.Singleton.ParseAndFormat(timeLeftStr, contaynerToFormat.ToArray());



					return timeLeftStr;

				}

			}



			public string actorImageId

			{

				get

				{

					string imageId = string.Empty;

					// Advertisement and any type without its own case both get the same
					// "ic_message" id.
					switch (_textEventInfoSimple.eventType)

					{

						case SharedTypes.TextEventType.Sale:

						{

							imageId = "ic_sale";

							break;

						}

						case SharedTypes.TextEventType.Tournament:

						{

							imageId = "ic_tournament";

							break;

						}

						case SharedTypes.TextEventType.Christmas:

						{

							imageId = "ic_crismas";

							break;

						}

						case SharedTypes.TextEventType.Halloween:

						{

							imageId = "ic_helloween";

							break;

						}

						case SharedTypes.TextEventType.ValentinesDay:

						{

							imageId = "ic_valentine";

							break;

						}

						case SharedTypes.TextEventType.Advertisement:

						{

							imageId = "ic_message";

							break;

						}

						case SharedTypes.TextEventType.TreasureHunt:

						{

							imageId = "ic_treasure_hunt";

							break;

						}

						case SharedTypes.TextEventType.RoyalFair:

						{

							imageId = "ic_royal_fair";

							break;

						}

						case SharedTypes.TextEventType.MastersDrafts:

						{

							imageId = "ic_drawings_masters";

							break;

						}

						case SharedTypes.TextEventType.ClanChallenge:

						{

							imageId = "ic_clan_challenge";

							break;

						}

						default:

						{

							imageId = "ic_message";

							break;

						}

					}



					return imageId;

				}

			}



			public string formPlankId

			{

				get

				{

					// The game canvas prefix is joined to the event's image name. The result is
					// the url that clickSignal passes to the image loader.
					return GameCore.gameCanvas + _textEventInfoSimple.image;

				}

			}



			public string formButtonText

			{

				get

				{

					string text = string.Empty;

					// Types not listed here give an empty string. ClanChallenge uses the same
					// player-level check as formButtonAction, so the label and the action agree.
					switch (_textEventInfoSimple.buttonType)

					{

						case SharedTypes.TextEventButtonType.Ok:

						{

							text = "TEFT_ButtonActionOk";

							break;

						}

						case SharedTypes.TextEventButtonType.RoyalShop:

						{

							text = "TEFT_ButtonActionRoyalShop";

							break;

						}

						case SharedTypes.TextEventButtonType.SpecialOffer:

						{

							text = "TEFT_ButtonActionSpecialOffer";

							break;

						}

						case SharedTypes.TextEventButtonType.OpenUrl:

						{

							text = "TEFT_ButtonActionOpenUrl";

							break;

						}

						case SharedTypes.TextEventButtonType.Workshop:

						{

							text = "TEFT_ButtonActionOpenWorkshop";

							break;

						}

						case SharedTypes.TextEventButtonType.PVEChallenge:

						{

							text = "TEFT_ButtonActionOk";

							break;

						}

						case SharedTypes.TextEventButtonType.ClanChallenge:

						{

							var session = GameCore.getSession();



							text = session.playerData.description.level >= session.baseCoefficients.clan_minPlayerLevel ?

								"TEFT_ButtonActionClanChallenge" : "TEFT_ButtonActionOk";

							break;

						}

					}



					return text;

				}

			}



			public Action formButtonAction

			{

				get

				{

					// All candidate actions are built on each get, and only the one chosen by
					// buttonType is returned.
					Action doNothing = () => { };

					Action showShop = () => PremiumShopForm.ShowByItemId(_textEventInfoSimple.royalShopId);

					Action showSpecialOffer = () => SpecialOfferForm.Show();

					Action openUrl = () => UnityEngine.Application.OpenURL(_textEventInfoSimple.url);

					Action openWorkshop = () =>

					{

						var itemMallType = GameCore.getItemMallType();

						var language = ItemsCollections.Manager.getCurrentLanguage();



						WorkshopForm.Show(ItemsCollections.Manager.isWorkshopEventTabEnabled(itemMallType, language));

					};

					Action openPveChallenge = () =>

					{

						var session = GameCore.getSession();

						var id = _getPveNodeUID();



						// Nothing happens when there is no session or no node holds the event's
						// challenge army.
						if (session != null && id != UInt32.MaxValue)

						{

							Location.instance.tryNodeSelect(id);

						}

					};

					Action openClanChallenge = () => ClanInfoForm.show(true);



					switch (_textEventInfoSimple.buttonType)

					{

						case SharedTypes.TextEventButtonType.Ok:

						{

							return doNothing;

						}

						case SharedTypes.TextEventButtonType.RoyalShop:

						{

							return showShop;

						}

						case SharedTypes.TextEventButtonType.SpecialOffer:

						{

							return showSpecialOffer;

						}

						case SharedTypes.TextEventButtonType.OpenUrl:

						{

							return openUrl;

						}

						case SharedTypes.TextEventButtonType.Workshop:

						{

							return openWorkshop;

						}

						case SharedTypes.TextEventButtonType.PVEChallenge:

						{

							return openPveChallenge;

						}

						case SharedTypes.TextEventButtonType.ClanChallenge:

						{

							var session = GameCore.getSession();



							return session.playerData.description.level >= session.baseCoefficients.clan_minPlayerLevel ?

								openClanChallenge : doNothing;

						}

					}



					return doNothing;

				}

			}



			/// <summary>
			/// Scans the location's nodes and returns the uid of the first node whose PvE challenge
			/// armies include the event's army id. It returns UInt32.MaxValue when there is no
			/// session or no match.
			/// </summary>
			private uint _getPveNodeUID()

			{

				var session = GameCore.getSession();



				if (session != null)

				{

					foreach (var locationNode in session.location.nodes.Nodes)

					{

						if (locationNode.Value.pveChallengeArmies != null &&

							locationNode.Value.pveChallengeArmies.Count > 0 &&

							locationNode.Value.pveChallengeArmies.Any(info => info.armyId == _textEventInfoSimple.pveChallengeArmyId))

						{

							return locationNode.Value.uid;

						}

					}

				}



				return UInt32.MaxValue;

			}



			public bool showTimer

			{

				get

				{

					return _textEventInfoSimple.showTime;

				}

			}

			public bool showOnGameStart

			{

				get

				{

					return _textEventInfoSimple.showOnGameStart;

				}

			}

			

			#endregion

			#endregion
			#region ImageLoader
			/// <summary>
			/// Loads images by url and caches each one under the url it was requested with. Both a
			/// cache hit and a finished download are reported through the same callback.
			/// </summary>
			public class ImageLoader
			{
				private Dictionary<string, Graphics.Image> _cache = new Dictionary<string, Graphics.Image>();

				public ImageLoader()
				{

				}



				public void load(string url, Action<Graphics.Image> callback)
				{
					// On a cache hit the callback runs at once, within this call.
					if (_cache.ContainsKey(url))
					{
						callback(_cache[url]);
					}
					else
					{
						GameCore.instance.StartCoroutine(_loadCoroutine(url, callback));
					}
				}



				/// <summary>
				/// Downloads the url. If the result is larger than the screen in either dimension,
				/// it builds a "_small" name just before the last extension and downloads that
				/// instead. Example: "host.com/img.png" becomes "host.com/img_small.png". A url
				/// with no dot is left unchanged, so no second download happens.
				/// </summary>
				private System.Collections.IEnumerator _loadCoroutine(string url, Action<Graphics.Image> callback)
				{
					Graphics.Image image = null;

					string currentUrl = url;
					using (var www = new UnityEngine.WWW(currentUrl))
					{
						yield return www;
						if (www.error == null)
						{
							image = new Graphics.Image(www.texture);
						}
						if (image != null)
						{
							if (image.Height > UnityEngine.Screen.height ||
								image.Width > UnityEngine.Screen.width)
							{
								string[] split = currentUrl.Split('.');
								currentUrl = split[0];
								for (uint j = 1; j < split.Length; j++)
								{
									if (j + 1 == split.Length)
										currentUrl += "_small";
									currentUrl += ".";
									currentUrl += split[j];
								}
							}
						}
					}
					TextEventActorWidget._log.Debug("currentUrl={0}", currentUrl);

					// If the smaller download fails, image still holds the full-size image from
					// the first download.
					if (currentUrl != url)
					{
						using (var www = new UnityEngine.WWW(currentUrl))
						{
							yield return www;
							if (www.error == null)
							{
								image = new Graphics.Image(www.texture);
							}
						}
					}

					// Failures are not cached, so a later load tries again. The ContainsKey check
					// matters when two loads of the same url overlap and both finish.
					if (image != null)
					{
						if (!_cache.ContainsKey(url))
						{
							_cache.Add(url, image);
						}
					}
					// Called with null when every download failed.
					if (callback != null)
						callback(image);

				}

			}

			/// <summary>
			/// One static loader is shared, so its cache covers every widget of this kind.
			/// </summary>
			public static ImageLoader imageLoader = new ImageLoader();
		#endregion
		}

	} //TextEventActorWidget

}
