/*
 * Builds and runs the main adventure-screen form: it binds named child widgets, opens the other
 * game forms from buttons and hotkeys, and keeps button states, tooltips, blink animations and
 * counters in step with the logic session. OnActivate subscribes to session events and runs _init,
 * and OnDeactivate removes the same handlers, the option listener and the chat link. Most
 * refreshes go through updateServices, reached from updateHeroDescription, _updateGuiState and
 * updateWidgetsStates. Blink flags live in static LogicSession fields, so they can be reapplied
 * whenever the hero description is refreshed. Binding three z-anchor properties writes into static
 * fields of the node, sub-node and player behaviours, which those classes share.
 */
namespace Gui
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using UnityEngine;
	using ZENRAVIA;
	using ZENRAVIA.Server.Times;
	using Common.Statistics;
	using Loot;
	using Logic;
	using SharedTypes;

	using Gui.Customs;

using Common;

	using Goto;


/// <summary>
/// Окно для взаимодействия с игрой
/// </summary>
public class AdventurePanel : Form
{
	/// <summary>
	/// Логгер
	/// </summary>
	private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.@get(typeof(AdventurePanel));

	/// <summary>
	/// Тип окна
	/// </summary>
	public const string TypeName = "AdventurePanel";

	/// <summary>
	/// Folder prefix for adventure background textures, kept as a path relative to the resource
	/// root.
	/// </summary>
	private const string backPath = "textures/interface/adventure/backgrounds/";

	#region VARIABLES

	/// <summary>
	/// For social network
	/// </summary>
	public global::Graphics.Image playerAvatarImage;

	/// <summary>
	/// Each BindWidget attribute links the member to the child widget with the given name, so
	/// renaming a widget in the layout breaks the binding.
	/// </summary>
	[BindWidget("actors_panel")]
	public ActorsPanelWidget actorsPanel { get; private set; }

	/// <summary>
	/// Виджет баров информации героя
	/// </summary>
	[BindWidget("hero_info_bar")]
	public HeroInfoBarWidget heroInfoBar { get; private set; }

	[BindWidget("activeBuffsPanel")]
	private PanelWidget _activeBuffsPanel;

	[BindWidget("bagBtn")]
	private ButtonWidget _bagBtn;

	[BindWidget("armyManagerBtn")]
	private ButtonWidget _armyManagerBtn;

	[BindWidget("spellbookBtn")]
	private ButtonWidget _spellbookBtn;

	[BindWidget("questJournalBtn")]
	private ButtonWidget _questJournalBtn;

	[BindWidget("workshopBtn")]
	private ButtonExWidget _workshopButton;

	[BindWidget("premiumShopPanel")]
	private Widget _premiumShopPanel;

	[BindWidget("premiumShopBtn")]
	private ButtonWidget _premiumShopBtn;

	/// <summary>
	/// Binding this property stores the anchor in SubNodeBehaviour's static field rather than in
	/// this form, so every sub-node shares the single anchor bound here.
	/// </summary>
	[BindWidget("subNodesZAnchor")]
	private Widget _SubNodesZAnchor
	{
		get { return SubNodeBehaviour.SubNodesZAnchor; }
		set { SubNodeBehaviour.SubNodesZAnchor = value; }
	}

	/// <summary>
	/// Stored in Player's static field, like the node anchors, so the player object reads the
	/// anchor bound by this form.
	/// </summary>
	[BindWidget("playerZAnchor")]
	private Widget _playerZAnchor
	{
		get { return Player.playerZAnchor; }
		set { Player.playerZAnchor = value; }
	}

	/// <summary>
	/// Stored in NodeBehaviour's static field; every node reads the anchor bound here.
	/// </summary>
	[BindWidget("nodesZAnchor")]
	private Widget _nodesZAnchor
	{
		get { return NodeBehaviour.nodesZAnchor; }
		set { NodeBehaviour.nodesZAnchor = value; }
	}

	[BindWidget("duelPanel")]
	private Widget _duelPanel;

	[BindWidget("duelBtn")]
	private ButtonWidget _duelBtn;

	[BindWidget("clanPanel")]
	private Widget _clanPanel;

	[BindWidget("clanBtn")]
	private ButtonWidget _clanBtn;

	[BindWidget("patrolPanel")]
	private Widget _patrolPanel;

	[BindWidget("patrolBtn")]
	private ButtonWidget _patrolBtn;

	[BindWidget("mailPanel")]
	private Widget _mailPanel;

	[BindWidget("mailBtn")]
	private ButtonWidget _mailBtn;

	[BindWidget("BottomPanel")]
	private Widget _bottomPanel;

	[BindWidget("FriendPanel")]
	protected AnchorWidget _friendPanel;

	[BindWidget("settingPanel")]
	private Gui.Customs.SettingsWidget _settings;

	[BindWidget("FriendHSButton")]
	protected CheckboxCompositeWidget _btnFriendHS;

	[BindWidget("FriendsPanel")]
	public FriendsWidget friendsPanel;

	[BindWidget("informer_widget")]
	public MessageInformerWidget informer;

	[BindWidget("ChatLog")]
	public ChatWidget chatWidget { get; private set; }
	
	[BindWidget("NewUnitInfo")]
	private NewItemInfoWidget _newUnitInfo;

	[BindWidget("NewItemInfo")]
	private NewItemInfoWidget _newItemInfo;
	
	/// <summary>
	/// Created in OnBindWidget when a child named "raidBtn" is bound; OnUpdate, OnButtonEvent and
	/// updateServices dereference it without a null check.
	/// </summary>
	private RaidButton _raidButton;

	/// <summary>
	/// Session captured once when the instance is created; many methods still check it for null,
	/// but several dereference it directly.
	/// </summary>
	private LogicSession _session = GameCore.getSession();
	private Location _location;

	/// <summary>
	/// These blinker properties expose the buttons only through IBlinker, so outside code can make
	/// them blink without reaching the button itself.
	/// </summary>
	public IBlinker armyManagerBlinker {
		get {return _armyManagerBtn;}
	}

	public IBlinker spellbookBlinker {
		get {return _spellbookBtn;}
	}

	public IBlinker duelBlinker {
		get {return _duelBtn;}
	}

	public IBlinker patrolBlinker {
		get {return _patrolBtn;}
	}

	public IBlinker friendsBarBlinker {
		get {return _btnFriendHS;}
	}
	
	/// <summary>
	/// Cursor name applied on every MouseEnter and MouseMove over this form.
	/// </summary>
	public string exCursorName = "kg_nopath";

	/// <summary>
	/// Child widgets whose names contain both "event" and "art", collected in OnBindWidget; _init
	/// shows only the one matching the active event.
	/// </summary>
	private List<Widget> _specialArt = new List<Widget>();

	#endregion

	#region CONSTRUCTOR

	/// <summary>
	/// Конструктор
	/// </summary>
	public AdventurePanel()
	{
		// Reset runs only when the exact type is AdventurePanel, so a subclass constructor skips
		// it here.
		if (GetType() == typeof (AdventurePanel)) {
			Reset();
		}
	}

	public override string GetTypeName()
	{
		return TypeName;
	}

	#endregion

	#region EVENTS

	/// <summary>
	/// При активации окна
	/// </summary>
	public override void OnActivate()
	{
		// Subscription comes before _init so that session changes raised during initialisation
		// already reach the handlers, and SetDoneLoading runs last, after the form is fully
		// filled.
		base.OnActivate();
		if (_session != null)
		{
			_session.updatingGuiState	+= _updateGuiState;
			_session.itemMallUpdated	+= _updatePremiumShopButtonState;
			_session.heroDescUpdated += updateHeroDescription;
		}

		_init();

		GameCore.SetDoneLoading();
	}

	/// <summary>
	/// При деактивации окна
	/// </summary>
	public override void OnDeactivate()
	{
		base.OnDeactivate();

		// Each subscription made in OnActivate and _init is removed here, so reactivation does not
		// register the handlers twice.
		GameSettings.UnsubscribeOnOptionChange(onOptionChange);

		ZENRAVIAClient.UnityClient.NetworkClient nClient = GameCore.getNetworkClient();
		if (nClient != null)
		{
			// Detaches the chat client from this form's chat widget, which _initWidgets attached.
			nClient.chatClient.setChatCtrl(null);
		}

		Manager.Singleton.Listener -= OnManagerEvent;
		Audio.MusicManager.Singleton.Stop();

		if (_session != null) {
			_session.updatingGuiState	-= _updateGuiState;
			_session.itemMallUpdated	-= _updatePremiumShopButtonState;
			_session.heroDescUpdated	-= updateHeroDescription;
		}
	}

	#endregion

	#region INIT

	/// <summary>
	/// Initialization
	/// </summary>
	private void _init()
	{
		// On Amazon devices a widget may carry a "kindleRect" attribute, and its parsed value
		// replaces the widget's normal rectangle before anything else is laid out.
		if (VideoChip.isAmazon) {
			ForEachChild(true, widget => {
				string kindleRectStr = string.Empty;
				if (widget.GetAttribute("kindleRect", ref kindleRectStr)) {
					widget.Rect = Geom2d.Rect.Parse(kindleRectStr);
				}
			});
		}

		_initWidgets();

		// _location must be set before updateHeroDescription below, because updateServices reads
		// _location.currentNode.
		_location = Location.instance;
		_location.form = this;
		
		if (_session != null)
			_session.eventProcessor.setActiveChatWidget(chatWidget);

		// Premium shop and duel panels start hidden and disabled; updateServices later makes both
		// panels visible and works out whether the buttons are enabled.
		_premiumShopPanel.Visible = false;
		_premiumShopBtn.Enabled = false;
		
		_duelPanel.Visible = false;
		_duelBtn.Enabled = false;
		
		_workshopButton.Enabled = false;

		if (_session != null) {
			// An art widget is shown only while an event is active and its lowercased name
			// contains the lowercased event type name; with EventType.None every collected art
			// widget is hidden.
			foreach (Widget artWidget in _specialArt) {
				artWidget.Visible = _session.activeEventType != SharedTypes.EventType.None
					&& artWidget.Name.ToLower().Contains(_session.activeEventType.ToString().ToLower());
			}
		}

		updateHeroDescription();

		Manager.Singleton.Listener += OnManagerEvent;
		Audio.MusicManager.Singleton.Play("music0");

		showNewUnitInfo();
		showNewCollectionInfo();

		// During the final tutorial part the bottom friend panel is forced hidden, and the friend
		// checkbox is then resynced so it shows the hidden state.
		if (TutorialManager.Singleton.Enabled(TutorialPart.FinalPart)) {
			TranslocateWidget friendBar = _bottomPanel as TranslocateWidget;
			if (friendBar != null) {
				friendBar.forceHide();
				_checkByChild(_btnFriendHS);
			}
		}

		// Clears a held inventory state left over from an earlier screen, if one is set.
		if (_session != null && _session.playerData.inventoryHelper.isHolded) {
			_session.playerData.inventoryHelper.isHolded = false;
		}
		
		GameSettings.SubscribeOnOptionChange(onOptionChange);
	}

	/// <summary>
	/// Shows the modal waiting form while a trade result is pending and removes it otherwise;
	/// called at the end of _updateGuiState.
	/// </summary>
	private void _updateWaitingFormState()
	{
		if( null == _session )
		{
			return;
		}

		if( _session.waitingForTradeOperationResult )
		{
			WaitingForm.Activate(TextManager.Singleton.ParseAndFormat("WF_Buying"));
		}
		else
		{
			WaitingForm.Deactivate();
		}
	}

	protected void OnManagerEvent(Manager theManager, ManagerEvent theEvent, object theParam0, object theParam1)
	{
		DisplayModeChangeManager.OnManagerEvent(theManager, theEvent, theParam0, theParam1);
	}

	public override void KeyDown(KeyCode keyCode)
	{
		// Enter keys move focus to chat and Escape is swallowed; only other keys reach the
		// settings widget and the base handler.
		switch( keyCode ) 
		{
			case KeyCode.Return:
			case KeyCode.KeypadEnter:
				chatWidget.SetFocus();
				break;
			case KeyCode.Escape:
				break;
			default:
				if( null != _settings ) 
				{
					_settings.onFormKeyDown(keyCode);
				}

				base.KeyPress(keyCode);
				break;
		}
	}

	/// <summary>
	/// Without a session none of the chat setup runs, including the friend-checkbox sync at the
	/// end.
	/// </summary>
	private void _initWidgets()
	{
		if (null == _session)
		{
			return;
		}
		informer.initMessages(_session._informer);

		// The tab with id "chat_tab_5" is added first, so it is the one SelectTab(0) picks below;
		// the last argument is passed through to AddTabByIds unchanged.
		chatWidget.AddTabByIds("chat_tab_5", "chat_tab_tool_tip5", 0);
		chatWidget.AddTabByIds("chat_tab_0", "chat_tab_tool_tip0", 3);

		ZENRAVIAClient.UnityClient.NetworkClient nClient = GameCore.getNetworkClient();
		if (nClient != null)
		{
			if (nClient.chatClient != null)
			{
				nClient.chatClient.setChatCtrl(chatWidget);
				// The clan chat tab is added only when the chat client reports clan chat as
				// available.
				if (nClient.chatClient.IsClanChatAvailable())
				{
					chatWidget.AddTabByIds("chat_tab_2", "chat_tab_tool_tip2", 2);
				}
			}
		}

		chatWidget.SelectTab(0);

		_checkByChild(_btnFriendHS);
	}

	/// <summary>
	/// Выставляет состояние чекбокса по состоянию ближайшей выезжающей панели-родителя
	/// </summary>
	private void _checkByChild(CheckboxCompositeWidget compositeCheckBox)
	{
		if (compositeCheckBox == null)
			return;

		// Walks up the parent chain from the checkbox and stops at the first TranslocateWidget;
		// checked means that panel is fully hidden, and if no such ancestor exists the checkbox is
		// left unchanged.
		for (Widget widget = compositeCheckBox; widget != null; widget = widget.Parent)
		{
			TranslocateWidget translocate = widget as TranslocateWidget;
			if (translocate != null)
			{
				compositeCheckBox.Checked = translocate.State == TranslocateStates.Hided;
				break;
			}
		}
	}

	public override void OnBindWidget(Widget child)
	{
		base.OnBindWidget(child);

		// Children with empty names are skipped; the name tests are case-sensitive for "raidBtn"
		// and case-insensitive for the event art, so "EventArt_Winter" and "winter_event_art" both
		// match.
		if (!string.IsNullOrEmpty(child.Name))
			
			if (child.Name == "raidBtn") {
				var buttonRaid = child as ButtonWidget;
				_raidButton = new RaidButton(buttonRaid, _getPlatformSuffics());
			
			} else if (child.Name.ToLower().Contains("event") && child.Name.ToLower().Contains("art")) {
				_specialArt.Add(child);
			}
	}
	#endregion

	#region WIDGETS HANDLERS

	/// <summary>
	/// Handler for button events
	/// </summary>
	/// <param name="theButton"></param>
	/// <param name="theEvent"></param>
	/// <param name="theParam"></param>
	public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
	{
		base.OnButtonEvent(theButton, theEvent, theParam);

		// Hovering over the patrol button refreshes its state and tooltip, so the cooldown
		// countdown is current while the pointer moves over it.
		if (theEvent == ButtonEvent.MouseMove && theButton == _patrolBtn) { 
			_updatePatrolModeBtnState();
			}
		if(theEvent != ButtonEvent.Click)
			return;

		// Buttons are matched by reference in this order; the raid test needs _raidButton to
		// exist, and the settings button is matched only by its name "setting".
		if      (theButton == _armyManagerBtn)			onArmyManagerButtonClick();
		else if (theButton == _spellbookBtn)			onBookOpen(SpellbookForm.BookTabs.Spellbook);
		else if (theButton == _bagBtn)					onInventoryButtonClick(null);
		else if (theButton == _questJournalBtn)			onJournalButtonClick();
		else if (theButton == _premiumShopBtn)			onRoyalShopButtonClick();
		else if (theButton == _duelBtn) 				tryShowArmySelector();
		else if (theButton == _patrolBtn) 				onPatrolModeStartClick();
		else if (theButton == _mailBtn)					onMailButtonClick();
		else if (_raidButton.isButton(theButton))		onRaidButtonClick();
		else if (theButton == _workshopButton)			onWorkshopButtonClick();
		else if (theButton == _clanBtn)					onClanButtonClick();
		else if (theButton.Name.Equals("setting")) {
			// Toggles the settings panel between shown and hidden.
			if (_settings.Visible == true)
				_settings.hide();
			else
				_settings.show();
		}
	}

	private void onClanButtonClick()
	{
		if (_clanBtn.Enabled)
		{
			ClanInfoForm.show(false);
		}
	}

	/// <summary>
	/// Обработчик кнопки для друзей
	/// </summary>
	private void OnFriendHSButtonClick()
	{
		// ActualTranslocate flips the panel, and the checkbox then follows the new state: checked
		// while hiding or hidden, unchecked while showing or shown, with GotoManager told when the
		// board opens.
		TranslocateWidget friendBar = _bottomPanel as TranslocateWidget;
		if (friendBar == null)
			return;
		friendBar.ActualTranslocate();
		CheckboxWidget button = FindWidget("FriendHSButton") as CheckboxWidget;
		if (button != null)
		{
			switch(friendBar.State)
			{
				case TranslocateStates.Hided:
				case TranslocateStates.Hiding:
					button.Checked = true;
					break;
				case TranslocateStates.Showed:
				case TranslocateStates.Showing:
					button.Checked = false;
					GotoManager.instance.onShowFriendBoard();
					break;	
			}
		}
	}

	/// <summary>
	/// A panel that is still sliding in counts as visible and one sliding out as hidden; if the
	/// bottom panel is not a TranslocateWidget the result is false.
	/// </summary>
	public bool isFriendBoardVisible() {
		TranslocateWidget friendBar = _bottomPanel as TranslocateWidget;
		if (friendBar != null)
			switch (friendBar.State) {
				case TranslocateStates.Hided:
				case TranslocateStates.Hiding:
					return false;
				case TranslocateStates.Showed:
				case TranslocateStates.Showing:
					return true;
		}
		return false;
	}

	/// <summary>
	/// Открывает менеджер действующей армии (и резервной)
	/// </summary>
	public void onArmyManagerButtonClick()
	{
		// The blink is stopped before showing the form; _armyManagerBlinking would mask it anyway
		// once the form exists.
		_armyManagerBlinking(false);
		ArmyManagerForm.Show(ArmyManagerForm.ArmyType.Army);
		if (ArmyManagerForm.Form != null) {
			GotoManager.instance.onShowArmyManagerForm(ArmyManagerForm.Form);
			hideNewUnitInfo();

			// Closing the army manager also hides the new-unit popup, which this method has
			// already hidden once when the form opened.
			ArmyManagerForm.Form.Listener = delegate(Form theForm, FormEvent theEvent, object theParam) {
				if (theEvent == FormEvent.Deactivate) {
					hideNewUnitInfo();
				}
			};
		}
	}

	/// <summary>
	/// Метод который открывает книгу интересностей
	/// </summary>
	/// <param name="iType">тип открытой вкладки</param>
	public void onBookOpen(SpellbookForm.BookTabs iType)
	{
		spellbookBlinking(false);
		// SpellbookForm.Show returns the form instance, which goes straight to GotoManager.
		GotoManager.instance.onShowSpellbookForm(SpellbookForm.Show (iType));
	}

	public void onInventoryButtonClick(ItemDesc itemToSelect)
	{
		_inventoryBlinking(false);
		InventoryForm.show(itemToSelect);
	}

	/// <summary>
	/// Открывает форму рыцарской почты
	/// </summary>
	private void onMailButtonClick()
	{
		if (_mailBtn.Enabled)
		{
			MailForm.Show();
		}
	}

	/// <summary>
	/// Если это возможно, то показываем окно выбора армии для дуэли
	/// </summary>
	private void tryShowArmySelector()
	{
		// The duel selector opens only when the duel button exists, is enabled and the player
		// stands in a node.
		if (_duelBtn == null || !_duelBtn.Enabled)
			return;

		if (!Location.isPlayerInNode())
			return;
		
		ArmySelectorForm.Show();
	}

	private void onRaidButtonClick()
	{
		// Acts as a toggle: if the garrison info form is already open it is closed; otherwise the
		// opponent is fetched first and the form is shown from the callback.
		if (_raidButton.buttonEnabled) {
			if (GarrisonArmyInfoForm.Form == null) {
				GarrisonArmyInfoForm.GetOpponent(dungeonOpponent => GarrisonArmyInfoForm.Show(dungeonOpponent));
			} else {
				GarrisonArmyInfoForm.Form.close();
			}
		}
	}
	/// <summary>
	/// Отображает окно журнала квестов
	/// </summary>
	private void onJournalButtonClick()
	{
		_questJournalBlinking(false);
		QuestJournalForm.Show();
	}

	private void onWorkshopButtonClick()
	{
		if (!_workshopButton.Enabled)
			return;
		workshopBlinking(false);
		WorkshopForm.Show(false);
		if (WorkshopForm.Form != null) {
			hideNewCollectionInfo();
			// Like the army manager, the workshop's deactivate listener hides the new-collection
			// popup.
			WorkshopForm.Form.Listener = delegate (Form theForm, FormEvent theEvent, object theParam) {
				if (theEvent == FormEvent.Deactivate) {
					hideNewCollectionInfo();
				}
			};
		}
	}

	/// <summary>
	/// Shows window with patrol mode settings.
	/// </summary>
	public void onPatrolModeStartClick()
	{
		if (!Location.isPlayerInNode())
		{
			return;
		}

		// The start form opens only when a patrol can start; during or after a running patrol the
		// process form opens instead, and on cooldown nothing happens.
		if (!patrolModeBtnIsDisabled())
		{
			HeroDescription heroDescription = _session.playerData.description;
			int curUnixTime = TimeManager.getUnixTime();
			if (heroDescription.patrolCanStart(curUnixTime))
			{
				PatrolModeStartForm.Show();
			}
			else if ((heroDescription.patrolIsProcess(curUnixTime) || heroDescription.patrolIsFinish(curUnixTime)))
			{
				PatrolModeProcessForm.Show();
			}
		}
	}

	private void onRoyalShopButtonClick()
	{
		PremiumShopForm.Show();
	}

	private void publishCallback(string json_result)
	{
		Debug.Log(json_result);
	}

	public override void OnCheckboxEvent(CheckboxWidget theButton, CheckboxEvent theEvent)
	{
		base.OnCheckboxEvent(theButton, theEvent);

		if (theEvent != CheckboxEvent.Changed)
			return;

		// A checkbox whose name starts with "checkbox" hides the "slots" widget while checked; the
		// call on the next line reads the characters after the eight-letter prefix as a number.
		if (theButton.Name.StartsWith("checkbox"))
		{
			System.Convert.ToInt32(theButton.Name.Substring(8));
			Widget slots = FindWidget("slots");
			if (slots != null)
				slots.Visible = !theButton.Checked;
		}

		// The "menu" checkbox shows "menu_panel" while checked; the friend checkbox is handled
		// through OnFriendHSButtonClick.
		if (theButton.Name == "menu")
		{
			Widget menu = FindWidget("menu_panel");

			if (menu != null)
				menu.Visible = theButton.Checked;
		}
		else if (theButton.Name == "FriendHSButton")
			OnFriendHSButtonClick();
	}

	#endregion

	#region UPDATE METHODS

	public override void OnUpdate(float theDelta)
	{
		base.OnUpdate(theDelta);

		// Runs every frame: hotkeys are polled, the raid button's timed state advances by the
		// frame delta, and the camera scissor tracks the friend panel's clipped height.
		_updateHotKeys();
		_raidButton.tryUpdateState(theDelta);
		
		MovableCamera camera = Location.instance.adventureCamera.GetComponent<MovableCamera>();
		
		if (camera != null) {
			camera.SetScissorSize(_friendPanel.WorldClippingRect.Height);
		}
	}

	public override void OnUpdateData()
	{
		base.OnUpdateData();
		// The clan button is enabled from the clan minimum level on; for minimum 10, level 9 is
		// disabled and level 10 enabled, and both tooltip texts are formatted with that minimum.
		_clanBtn.Enabled = _session.playerData.description.level >= _session.baseCoefficients.clan_minPlayerLevel;
		_clanBtn.ToolTip.TextId = _clanBtn.Enabled
			? "AP_Clan_TooltipEnable"
			: "AP_Clan_TooltipDisable";
		_clanBtn.ToolTip.Format(_session.baseCoefficients.clan_minPlayerLevel);
	}

	public void updateWidgetsStates()
	{
		updateServices();
	}

	/// <summary>
	/// Redraws the node widget of the given node in the current location; nothing happens without a
	/// location, a description or a matching node object.
	/// </summary>
	private void _updateNodeWidget(NodeDescription nodeDescription)
	{
		if (Location.instance == null || nodeDescription == null)
			return;

		NodeBehaviour node = Location.instance.getNodeGameObject(nodeDescription.uid);

		if (node != null)
			node.UpdateNodeWidget();
	}

	private void _updatePatrolModeBtnState()
	{
		_patrolPanel.Visible = true;
		// Patrol stays unavailable while the player moves, while a battle start is pending or
		// while the patrol is cooling down; the panel itself is always made visible.
		_patrolBtn.Enabled = !Location.instance.isMoving && !_session.waitingForStartBattle && !patrolModeBtnIsDisabled();
		_updatePatrolTooltip(_patrolBtn.Enabled);
	}

	private void _updateWorkshopButtonState()
	{
		// Parameter 0 of the Equip tutorial part holds a quest id; during the tutorial the
		// workshop unlocks only once that quest is active or in the quest history, and outside the
		// tutorial only a pending battle disables it.
		var tutEquipFirstNeededQuestId = TutorialManager.Singleton.GetParam(TutorialPart.Equip, 0);
		var parsedId = System.Convert.ToUInt32(tutEquipFirstNeededQuestId);
		_workshopButton.Enabled = !_session.waitingForStartBattle && (!TutorialManager.Singleton.Started || _session.playerData.getActiveQuestDesc(parsedId) != null || _session.playerData.getHistoryQuestDesc(parsedId) != null);
	}

	private void _updatePatrolTooltip(bool enabled)
	{
		// The enabled tooltip is chosen by platform; for a disabled button the tooltip is replaced
		// only for cooldown or an empty army, otherwise the previous text stays.
		if (enabled)
		{
			_patrolBtn.ToolTip.Format((GameCore.isDontNeedShowHotkey) ? "AP_Patrol_Tooltip_Enabled_Tablets" : "AP_Patrol_Tooltip_Enabled");
			return;
		}

		if (_session == null || _session.playerData == null || _session.playerData.description == null)
		{
			return;
		}

		HeroDescription heroDescription = _session.playerData.description;
		int curUnixTime = TimeManager.getUnixTime();
		string cooldownStr;
		if (heroDescription.patrolIsCooldown(curUnixTime))
		{
			// Seconds left equal cooldown plus patrol close time minus now; with cooldown 600,
			// close time 1000 and now 1300 it is 300, shown as "05:00", while 15 seconds or fewer
			// show the few-seconds text instead.
			int ttl = _session.baseCoefficients.patrolModeCooldown + heroDescription.patrolModeData.timeClosePatrol - curUnixTime;
			var tooltipKey = (GameCore.isDontNeedShowHotkey) ? "AP_Patrol_Tooltip_Disabled_Tablets" : "AP_Patrol_Tooltip_Disabled";
			if (ttl > 15)
			{
				var remainingTime = TimeSpan.FromSeconds(ttl);
				cooldownStr = string.Format("{0:00}:{1:00}", remainingTime.Minutes, remainingTime.Seconds);
			}
			else
			{
				cooldownStr = TextManager.Singleton.GetText("MS_ButtonAskFriend_tooltip_disable_fewSeconds");
			}
			_patrolBtn.ToolTip.Format(tooltipKey, cooldownStr);
		}
		else if (heroDescription.activeArmyDescription.isArmyEmpty)
		{
			_patrolBtn.ToolTip.Format((GameCore.isDontNeedShowHotkey) ? "AP_Patrol_Tooltip_ArmyEmpty_Tablets" : "AP_Patrol_Tooltip_ArmyEmpty");
		}
	}

	/// <summary>
	/// Only the cooldown counts here; moving or a pending battle is checked separately in
	/// _updatePatrolModeBtnState.
	/// </summary>
	public bool patrolModeBtnIsDisabled()
	{
		return _session.playerData.description.patrolIsCooldown(TimeManager.getUnixTime());
	}

	public bool duelBtnIsDisabled()
	{
		return !_duelBtn.Enabled;
	}

	public override void MouseEnter()
	{
		base.MouseEnter();
		// The cursor is set again on each move so that this form's cursor wins over one set by
		// other widgets.
		CursorManager.Singleton.SetCursor(exCursorName);
	}

	public override void MouseMove(Geom2d.Vector thePos)
	{
		base.MouseMove(thePos);
		CursorManager.Singleton.SetCursor(exCursorName);
	}

	#endregion

	internal void updateHeroDescription() {
		// The description can still be missing at activation time; in that case nothing is filled
		// and a later heroDescUpdated event retries.
		HeroDescription desc = _session.playerData.description;
		if (desc == null) {
			_Log.Debug("Hero description not inited yet");
			return;
		}

		_Log.Debug("Fill Hero description info");
		_initPlayerAvatar(desc);

		updateServices();
		// Inventory and quest icon
		_questJournalBlinking(LogicSession.questButtonBlinking);
		_inventoryBlinking(LogicSession.inventoryButtonBlinking);
		_armyManagerBlinking(LogicSession.armyManagerButtonBlinking);
		spellbookBlinking(LogicSession.spellbookButtonBlinking);
		workshopBlinking(LogicSession.workshopButtonBlinking);

		InvalidateData();
	}

	public void StartLicenseEffect(uint impactId) {
		if (heroInfoBar != null)
			heroInfoBar.accentImpact(impactId);
	}

	private void _initPlayerAvatar(HeroDescription desc) {
		// The avatar is requested only until one image has been stored; once playerAvatarImage is
		// set, later calls return at once.
		if (playerAvatarImage != null) {
			return;
		}

		SocialNetworkApi nApi = GameCore.getSocialNetworkApi();
		if (nApi != null)
		{
			nApi.LoadAvatar(desc.avatar, desc.sex, _onPlayerFaceImageLoaded, true, null);
		}
		else
		{
			// Without a social network API the callback is invoked directly with null, so the
			// level-up task is still allowed to show.
			_onPlayerFaceImageLoaded(null, null);
		}
	}

	private void _updateHotKeys()
	{
		Form topForm = Manager.Singleton.GetFocusForm();
		// Hotkeys are ignored while chat or the invite form has focus, while the tutorial runs or
		// while the on-screen keyboard is up.
		if (Manager.Singleton.IsFocusedChild(chatWidget) || Manager.Singleton.IsFocusedChild(Invite50FriendsForm.SingletonForm)
			|| TutorialManager.Singleton.Started || EditWidget.IsKeyboardVisible)
			return;

		// Each key acts only when the focused form is this panel or one of the related forms
		// listed for it, so a key pressed inside that form can still reach its handler.
		if (Input.GetKeyDown(KeyCode.Space))
		{
			if (topForm != null && (topForm.GetTypeName() == TypeName || topForm.GetTypeName() == "ArmySelectorForm"))
				tryShowArmySelector();
		}
		if (Input.GetKeyDown(KeyCode.A))
		{
			if (topForm != null && (topForm.GetTypeName() == TypeName || topForm.GetTypeName() == "ArmyManagerForm"
				|| topForm.GetTypeName() == "ArmySelectorForm" || topForm.GetTypeName() == "GarrisonArmyInfoForm"
				|| topForm.GetTypeName() == "ArmyInfoForm"))
				onArmyManagerButtonClick();
		}
		if (Input.GetKeyDown(KeyCode.B))
		{
			if (topForm != null && (topForm.GetTypeName() == TypeName || topForm.GetTypeName() == "GarrisonArmyInfoForm"
				|| topForm.GetTypeName() == "SpellbookForm"))
				onBookOpen(SpellbookForm.BookTabs.Spellbook);
		}
		if (Input.GetKeyDown(KeyCode.I))
		{
			if (topForm != null && (topForm.GetTypeName() == TypeName || topForm.GetTypeName() == "InventoryForm"))
				onInventoryButtonClick(null);
		}
		if (Input.GetKeyDown(KeyCode.W))
		{
			if (topForm != null && (topForm.GetTypeName() == TypeName || topForm.GetTypeName() == "WorkshopForm"))
				onWorkshopButtonClick();
		}
		if (Input.GetKeyDown(KeyCode.J))
		{
			if (topForm != null && (topForm.GetTypeName() == TypeName || topForm.GetTypeName() == "QuestJournalForm"))
				onJournalButtonClick();
		}
		if (Input.GetKeyDown(KeyCode.E))
		{
			// From this panel the mail key works only while the mail panel is visible, which
			// updateMailBtn allows only when incoming items exist.
			if (topForm != null && (((topForm.GetTypeName() == TypeName) && _mailPanel.Visible) || (topForm.GetTypeName() == "MailForm")))
				onMailButtonClick();
		}
		if (Input.GetKeyDown(KeyCode.P))
		{
			if (topForm != null && (topForm.GetTypeName() == TypeName || topForm.GetTypeName() == "PatrolModeStartForm"))
				this.onPatrolModeStartClick();
		}
		if (Input.GetKeyDown(KeyCode.R)) {
			if (topForm != null && (topForm.GetTypeName() == TypeName || topForm.GetTypeName() == "PremiumShopForm"))
				this.onRoyalShopButtonClick();
		}
		if (Input.GetKeyDown(KeyCode.S)) {
			if (topForm != null && (topForm.GetTypeName() == TypeName || topForm.GetTypeName() == "NodeShopForm"))
				this.onNodeShopButtonClick(Location.instance.currentNode);
		}
		if (Input.GetKeyDown(KeyCode.T)) {
			if (topForm != null && (topForm.GetTypeName() == TypeName || topForm.GetTypeName() == "GarrisonArmyInfoForm"))
				this.onRaidButtonClick();
		}
		if (Input.GetKeyDown(KeyCode.G)) {
			if (topForm != null && (topForm.GetTypeName() == TypeName || topForm.GetTypeName() == "ClanInfoForm"))
				this.onClanButtonClick();
		}
	}

	/// <summary>
	/// Handler for node shop button click
	/// </summary>
	/// <param name="node">Node which shop to open</param>
	public void onNodeShopButtonClick(NodeDescription node) {
		if (!Location.isPlayerInNode()) {
			return;
		}

		// Shops are keyed by a global node id built from the location uid and the node uid; a
		// missing or empty shop opens nothing.
		var globalNodeId = PlayerPersistentData.getGlobalNodeId(Location.instance.uid, node.uid);
		var nodeShop = _session.playerData.getNodeShop(globalNodeId);
		if (nodeShop == null || nodeShop.Count == 0)
		{
			return;
		}
		GotoManager.instance.onShowNodeShopForm(NodeShopForm.Show(globalNodeId));
	}

	private void _setPlayerFace( global::Graphics.Image image )
	{
		playerAvatarImage = image;
		// Allows the level-up task to show once the avatar step is done, even when the image is
		// null.
		ShowLeveUpTask.canShow = true;
	}

	private void _onPlayerFaceImageLoaded(object param, global::Graphics.Image texture)
	{
		if ( texture == null )
		{
			// A null texture is only logged; it is still stored and unblocks the level-up task.
			Debug.Log( "Why texture is null ???" );
		}
		_setPlayerFace( texture );
	}


	#region PANEL ELEMENTS

	/// <summary>
	/// Отобразить активность крестика в правом углу
	/// </summary>
	/// <param name="bActive">активен или нет</param>
	internal void updateQuestsInfo(bool bActive)
	{
		// The bActive argument is not read; the blink state comes from the static session flag.
		_questJournalBlinking(LogicSession.questButtonBlinking);
	}

	#endregion
	#region BLINKING
	protected void _questJournalBlinking(bool flag)
	{
		LogicSession.questButtonBlinking = flag;
		
		// The icon reflects whether active quests exist and does not depend on the blink flag;
		// this setter, unlike the others, does not mask the flag while its form is open.
		_questJournalBtn.ImageId = _session != null && _session.playerData.hasActiveQuests() ? "button_tasks_active_55x57" : "button_tasks_55x57";

		var anim = _questJournalBtn.FindWidget("blink") as AnimationWidget;
		_setBlinking(flag, anim);
	}

	public void _inventoryBlinking(bool flag)
	{
		// Blinking is forced off while the inventory form is open, and the masked value is what
		// gets stored.
		flag &= InventoryForm.Form == null;

		LogicSession.inventoryButtonBlinking = flag;

		var anim = _bagBtn.FindWidget("blink") as AnimationWidget;
		_setBlinking(flag, anim);
	}

	public void _armyManagerBlinking(bool flag)
	{
		// Same masking as inventory: no blinking while the army manager form exists.
		flag &= ArmyManagerForm.Form == null;

		LogicSession.armyManagerButtonBlinking = flag;

		var anim = _armyManagerBtn.FindWidget("blink") as AnimationWidget;
		_setBlinking(flag, anim);
	}

	public void spellbookBlinking(bool flag)
	{
		// No blinking while the spellbook form exists.
		flag &= SpellbookForm.Form == null;

		LogicSession.spellbookButtonBlinking = flag;

		var anim = _spellbookBtn.FindWidget("blink") as AnimationWidget;
		_setBlinking(flag, anim);
	}

	public void workshopBlinking(bool flag)
	{
		// No blinking while the workshop form exists.
		flag &= WorkshopForm.Form == null;

		LogicSession.workshopButtonBlinking = flag;

		AnimationWidget anim = _workshopButton.FindWidget("blink") as AnimationWidget;
		_setBlinking(flag, anim);
	}

	private void _setBlinking(bool flag, AnimationWidget aw)
	{
		// Does nothing without a session or when the button has no "blink" child animation.
		if (_session == null || aw == null)
			return;

		// Starts only an animation that is not yet playing and stops only one that is playing, so
		// repeated calls with the same flag do not restart it.
		if (flag)
		{
			if (!aw.IsPlay)
			{
				aw.Visible = true;
				aw.Start();
			}
		}
		else
		{
			if (aw.IsPlay)
			{
				aw.Visible = false;
				aw.Stop();
			}
		}
	}
	#endregion
	#region SERVICES

	/// <summary>
	/// Central refresh of service buttons; it needs _raidButton and _location to be set, so it must
	/// not run before binding and _init have done so.
	/// </summary>
	internal void updateServices() {
		updateMailBtn();
		_updatePremiumShopButtonState();
		_updateDuelButtonState();
		_updatePatrolModeBtnState();
		_updateWorkshopButtonState();
		_raidButton.updateState();
		_updateNodeWidget(_location.currentNode);
	}

	private void _updatePremiumShopButtonState()
	{
		_premiumShopPanel.Visible = true;
		 
		// Enabled only when the credit shop has items and no battle start is pending; the panel is
		// always made visible.
		_premiumShopBtn.Enabled = null != _session && null != _session.playerData.itemsForCredits && 
			!_session.playerData.itemsForCredits.isEmpty() && !_session.waitingForStartBattle;
	}

	private void _updateDuelButtonState()
	{
		_duelPanel.Visible = true;

		// Duel needs the hero at or above the minimum PvP level, not moving and no pending battle;
		// for minimum 5, a level-4 hero sees the disabled tooltip formatted with 5.
		int minPvpLevel = _session.baseCoefficients.minPvPLevel;
		_duelBtn.Enabled = !Location.instance.isMoving && !_session.waitingForStartBattle &&
				_session.playerData.description.level >= minPvpLevel;

		if (_duelBtn.Enabled)
			_duelBtn.ToolTip.TextId = "AP_DuelTooltipEnable_" + _getPlatformSuffics();
		else {
			_duelBtn.ToolTip.TextId = "AP_DuelTooltipDisable_" + _getPlatformSuffics();
			_duelBtn.ToolTip.Format(minPvpLevel);
		}
	}

	private string _getPlatformSuffics() {
		// Text ids end in "Tablet" where hotkeys are hidden and in "PC" otherwise.
		return (GameCore.isDontNeedShowHotkey) ? "Tablet" : "PC";
	}

	// Обновление зависимостей состояний формы
	public void _updateGuiState()
	{
		if (null == _session)
		{
			return;
		}

		// A pending battle closes the army manager and disables the main buttons; each refresh
		// recomputes them from the same flag, so they re-enable once it clears.
		if (_session.waitingForStartBattle)
		{
			// Необходимо закрыть окно управления армиями
			ArmyManagerForm.CloseForm();
		}

		if (null != _session.location)
		{
			_session.location.updatePlayerWidget();
			_session.location.updateSubNodesGuiState();
		}

		_armyManagerBtn.Enabled = !_session.waitingForStartBattle;

		if (null != _spellbookBtn)
		{
			_spellbookBtn.Enabled = !_session.waitingForStartBattle;
		}

		if (null != _bagBtn)
		{
			_bagBtn.Enabled = !_session.waitingForStartBattle;	}

		_questJournalBtn.Enabled = !_session.waitingForStartBattle;

		// After this form's own buttons, the external army selector and dungeon friends forms
		// refresh, and the waiting form is set last.
		updateServices();
		ArmySelectorForm.updateGuiState();
		DungeonFriendsForm.updateGuiState();

		_updateWaitingFormState();
	}

	public bool updateMailBtn()
	{
		_mailBtn.Enabled = _session != null && !_session.waitingForStartBattle;

		// The panel is shown only outside the final tutorial part and only when at least one
		// incoming item of any listed kind exists.
		_mailPanel.Visible = _session != null && !TutorialManager.Singleton.Enabled(TutorialPart.FinalPart) && 
			(_session.playerData.giftsManager.hasIncomingGifts() ||
			_session.playerData.dungeonManager.hasIncomingRequests() ||_session.playerData.dungeonManager.hasIncomingAccepts() ||
			_session.playerData.friendshipManager.hasIncomingRequests() || _session.playerData.friendshipManager.hasIncomingAccepts() ||
			_session.playerData.friendshipManager.hasIncomingRemoves() || _session.playerData.friendshipManager.hasIncomingRejecting() ||
			_session.playerData.castleAttackLogManager.hasIncomingLogMessages() ||
			_session.playerData.inventoryHelper.hasIncomingCollectionAccepts());

		// Показываем тултип даже когда кнопка не активна, чтобы пользователь понимал почему он ее не может открыть
		if (GameCore.isDontNeedShowHotkey)
		{
			_mailBtn.ToolTip.TextId = _mailBtn.Enabled ? "AP_RoyalMailButtonEnabledTooltip_Tablets" : "AP_RoyalMailButtonDisabledTooltip_Tablets";
		}
		else
		{
			_mailBtn.ToolTip.TextId = _mailBtn.Enabled ? "AP_RoyalMailButtonEnabledTooltip" : "AP_RoyalMailButtonDisabledTooltip";
		}

		var lb = _mailPanel.FindWidget("messagesCount") as RichTextWidget;
		// The badge count sums incoming items of every kind; with no session it is 0, and a zero
		// count shows an empty label instead of "0".
		int number = (_session != null) ? (_session.playerData.giftsManager.getIncomingGiftsCount() +
			_session.playerData.dungeonManager.getIncomingRequestsCount() +  _session.playerData.dungeonManager.getAcceptsCount() +
			_session.playerData.friendshipManager.getAcceptsCount() + _session.playerData.friendshipManager.getIncomingRequestsCount() +
			_session.playerData.friendshipManager.getRejectedCount() + _session.playerData.friendshipManager.getRemovedCount() +
			_session.playerData.castleAttackLogManager.getIncomingLogMessageCount() + _session.playerData.inventoryHelper.getAcceptCollectionRequestsCount()) : 0;

		if (lb != null)
			lb.Format(number == 0 ? string.Empty : number.ToString());

		// Returns whether the summed count is above zero.
		return number == 0 ? false : true;
	}


		#endregion
		#region CONTEXT FUNCTIONS

		/// <summary>
		///  Получение текста для фигур в контексте
		/// </summary>
	public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
	{
		// A parameter already resolved by an earlier handler is left untouched.
		if (theResult)
			return;

		HeroDescription desc = _session.playerData.description;
		if (desc == null) {
			_Log.Debug("Hero description not inited yet");
			return;
		}

		if (theName == "leadership")
		{
			theValue = desc.leadership.ToString();
			theResult = true;
			return;
		}
		if (theName == "extraLeadership")
		{
			// The shown extra value is buffed leadership minus base leadership in unsigned
			// arithmetic; buffed 120 and base 100 give "20".
			uint unbattleBonusLeadership = desc.buffedLeadership(true);
			unbattleBonusLeadership -= desc.leadership;
			theValue = unbattleBonusLeadership.ToString();
			theResult = true;
			return;
		}
	}
	#endregion

		public void InitFriendsWidget() {
			// Initialises the friends panel with a null argument.
			friendsPanel.Init(null);
		}

		#region NewUnitInfo

		/// <summary>
		/// Отображает информацию о наличии новых юнитов с автопопапом на них
		/// </summary>
		internal void showNewUnitInfo() {
			if (_newUnitInfo == null)
				return;
			// Visibility and the shown unit both come from ArmyManagerForm; with no new unit the
			// popup is hidden.
			_newUnitInfo.Visible = ArmyManagerForm.hasNewUnit();
			_newUnitInfo.setUnit(ArmyManagerForm.getNewUnit());
		}

		/// <summary>
		/// Скрывает информацию о новых юнитах
		/// </summary>
		internal void hideNewUnitInfo() {
			if (_newUnitInfo != null) {
				_newUnitInfo.Visible = false;
				_newUnitInfo.setUnit(null);
			}
		}

		/// <summary>
		/// Показывает инфу об узнанном предмете
		/// </summary>
		internal void showNewCollectionInfo() {
			if (_newItemInfo == null)
				return;

			// The same new-collection check drives both the workshop blink and the popup's
			// visibility.
			bool workshopInfo = WorkshopForm.hasNewCollectionItem();
			workshopBlinking(workshopInfo);
			_newItemInfo.Visible = workshopInfo;
			_newItemInfo.setItem(WorkshopForm.getNewCollectionItem());
		}

		/// <summary>
		/// Locks or unlocks the auto-reject button in settings; without a settings widget the call
		/// does nothing.
		/// </summary>
		internal void setEnabledAutoRejectCB(bool enabled) {
			if (_settings != null) {
				if (enabled)
					_settings.unlockAutoRejectBtn();
				else
					_settings.lockAutoRejectBtn();
			}
		}

		/// <summary>
		/// Скрывает инфу об узнанном предмете
		/// </summary>
		internal void hideNewCollectionInfo() {
			if (_newItemInfo == null)
				return;

			_newItemInfo.Visible = false;
			// The cast picks the ItemDesc overload of setItem for the null argument.
			_newItemInfo.setItem((ItemDesc)null);
		}

		#endregion

		#region OPTIONS UPDATES

		/// <summary>
		/// Обновление связанных с сменой состояния опций параметров на форме
		/// </summary>
		private void onOptionChange(GameSettings.Options option, System.Object newValue)
		{
			// Each option change is reported to statistics and then forwarded to the settings
			// widget and the display-mode manager.
			Statistics.OnGameSettingsEvent(option, newValue);

			_settings.onChangeSetting(option, newValue);
			DisplayModeChangeManager.onChangeSetting(option, newValue);

			// A full-screen switch also refreshes sub-node states in the current location.
			if (option == GameSettings.Options.FULL_SCREEN)
			{
				_session.location.updateSubNodesStates();
				return;
			}
		}

		#endregion
}
}
