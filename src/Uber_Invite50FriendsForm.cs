/*
 * Lets the player pick up to a capped number of friends and send them either a social-network
 * invite or a dungeon request, depending on the form's mode. The Show overloads create or reuse
 * one static instance and set its mode, limit, hidden friends and event data; activation then
 * calls _updateData, which loads friends asynchronously on first use and is called again from the
 * load callbacks once data arrives. Clicking an item moves its widget between the available and
 * selected lists, the checkbox selects or clears in bulk, and the filter box hides names that do
 * not match. The invite button sends by mode and closes the form, and deactivation clears the
 * static instance.
 */
namespace Gui
{

using Logic;
using UnityEngine;
using Protocol;
using TextManager = Common.TextManager;
using System;
using System.Collections.Generic;
using System.Linq;

public class Invite50FriendsForm : Form
{   
	private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(Invite50FriendsForm));
	
	/// <summary>
	/// The numeric values are indices into _forms: Invite (0) and Dungeon (1) each have a form
	/// name, while Unknown (2) has none and GetTypeName handles it separately.
	/// </summary>
	public enum Mode
	{
		Invite=0,
		Dungeon,
		Unknown
	}
	
	// bind attributes


	[BindWidget("inviteButton")]				private ButtonWidget			_inviteButton		 = null;
	[BindWidget("waitFriends")]					private AnimationWidget 		_waitFriends		 = null;
	

	[BindWidget("friendsList")]					private ListViewWidget			_friendsList		 = null;
	[BindWidget("selectedFriendsList")]			private ListViewWidget			_selectedFriendsList = null;
	
	[BindWidget("select50CheckBox")]			private CheckboxExWidget		_select50CheckBox	 = null;
	
	[BindWidget("filterEdit")]					private EditWidget 				_filterEdit 		 = null; 

	[BindWidget("titleInfo")] 					private RichTextWidget			_titleInfo			 = null;
    [BindWidget("titleInfoImg")]				private ImageWidget 			_titleInfoImage      = null;

	[BindWidget("filledPlank")]					private Widget					_filledPlank		 = null;
	[BindWidget("selectAllWidget")]				private Widget					_selectAllWidget	 = null;

	[BindWidget("filledPlank_InviteText")]		private RichTextWidget 			_filledPlankInviteText = null;


	/// <summary>
	/// True while a friend fetch is in progress; the fill methods check it so they do not start a
	/// second fetch, and updateGUIState uses it to show and animate the spinner.
	/// </summary>
	protected bool WaitForData         = false;
	/// <summary>
	/// Set once a fetch has finished, so an empty result does not trigger another fetch; each Show
	/// overload sets it back to false.
	/// </summary>
	protected bool isDownloadedData    = false;
	
	/// <summary>
	/// Assigned by the Show overloads and set to null in OnDeactivate; the static helpers do
	/// nothing while it is null.
	/// </summary>
	public static Invite50FriendsForm SingletonForm = null;
	

	
	
	
	/// <summary>
	/// Chooses the form name, the fill path (_fillFriends or _fillDungeonFriend), what closing does
	/// and which send path the invite button uses.
	/// </summary>
	private Mode _mode = Mode.Unknown;
	
	/// <summary>
	/// Read once when the field is initialized; while it is null, _init and updateGUIState return
	/// early.
	/// </summary>
	private LogicSession _session = GameCore.getSession();

	
	/// <summary>
	/// Cap on manual selection, recomputed on each list fill as the smaller of MaxUsersLimit and
	/// the number of eligible friends: with a limit of 50 and 12 friends it becomes 12, so picking
	/// all 12 marks the list as full.
	/// </summary>
	protected int max_users = 50;
	
	/// <summary>
	/// Upper bound for MaxUsersLimit, which every Show overload sets to this value or lower.
	/// </summary>
	protected static readonly int FB_max_users = 50;
	
	// Максимальное количество друзей, доступное при создании ивента в данный момент
	public int MaxUsersLimit { get; protected set; }
	
	
	
	/// <summary>
	/// Social-network ids that are left out of the list; the Show overloads append to it, and list
	/// fills filter by it again because it can grow after the fetch.
	/// </summary>
	internal List<string> restrictedFriends = new List<string>(FB_max_users);
	/// <summary>
	/// Cache of fetched friends; a fetch starts only while it is empty.
	/// </summary>
	private List<SocialNetworkUserData> _allFriends = new List<SocialNetworkUserData>();
	/// <summary>
	/// Comma-separated dungeon data; its first two fields go into the sent-invite statistics.
	/// </summary>
	protected string eventData = null;	
	/// <summary>
	/// Passed to the request prompt and to the server call that records dungeon requests.
	/// </summary>
	private string _eventKey = null;
	
	/// <summary>
	/// When true, closing the form and finishing the invite each send a statistics event that
	/// includes the player's level.
	/// </summary>
	protected bool _logUserAction = false;
	
	/// <summary>
	/// Calls the parameterless Show, then appends the hidden ids and forces Invite mode.
	/// </summary>
	internal static Invite50FriendsForm Show(List<string> hiddenFriends)
	{
		Invite50FriendsForm.Show();
		Invite50FriendsForm.SingletonForm.restrictedFriends.AddRange(hiddenFriends);
		Invite50FriendsForm.SingletonForm._mode = Mode.Invite;
		return Invite50FriendsForm.SingletonForm;
	}

	/// <summary>
	/// Reuses the open instance or activates the invite form by name. It resets the download flag
	/// and raises the limit to the ceiling, but unlike the five-argument overload it does not call
	/// _updateData itself.
	/// </summary>
	internal static Invite50FriendsForm Show()
	{
		if (Invite50FriendsForm.SingletonForm == null)
            Invite50FriendsForm.SingletonForm = Manager.Singleton.ActivateForm(Invite50FriendsForm.GetTypeName(Mode.Invite), true) as Invite50FriendsForm;
		
		Invite50FriendsForm.SingletonForm.isDownloadedData = false;

		Invite50FriendsForm.SingletonForm._mode = Mode.Invite;
        Invite50FriendsForm.SingletonForm.MaxUsersLimit = Invite50FriendsForm.FB_max_users;

		return Invite50FriendsForm.SingletonForm;
	}

	/// <summary>
	/// Activates the form named for the given mode if none is open, and accepts a null hidden list.
	/// The limit is clamped: 30 stays 30 and 80 becomes 50, while zero or a negative value passes
	/// through and makes _updateData show the filled plank in Dungeon mode. _updateData then runs
	/// at once.
	/// </summary>
	internal static Invite50FriendsForm Show( List<string> hiddenFriends, Mode mode, string key, string data, int maxUsers)
	{
		if (Invite50FriendsForm.SingletonForm == null)
            Invite50FriendsForm.SingletonForm = Manager.Singleton.ActivateForm(Invite50FriendsForm.GetTypeName(mode), true) as Invite50FriendsForm;
		
		if (hiddenFriends != null)
			Invite50FriendsForm.SingletonForm.restrictedFriends.AddRange(hiddenFriends);
		
		Invite50FriendsForm.SingletonForm._eventKey = key;
		Invite50FriendsForm.SingletonForm.isDownloadedData = false;
		Invite50FriendsForm.SingletonForm._mode = mode;
		Invite50FriendsForm.SingletonForm.eventData = data;
		Invite50FriendsForm.SingletonForm.MaxUsersLimit = Math.Min(maxUsers, Invite50FriendsForm.FB_max_users);
		
		Invite50FriendsForm.SingletonForm._updateData();
		
		return Invite50FriendsForm.SingletonForm;
	}

	/// <summary>
	/// Same as the parameterless Show, but also records whether user actions should be logged to
	/// statistics.
	/// </summary>
	internal static Invite50FriendsForm Show(bool logUserAction)
	{
		Invite50FriendsForm.Show();
		Invite50FriendsForm.SingletonForm._logUserAction = logUserAction;
		return Invite50FriendsForm.SingletonForm;
	}


	/// <summary>
	/// The order must match the Mode values, because both the constructor and GetTypeName convert
	/// between a name and its index.
	/// </summary>
	private static string[] _forms = new string[]{"Invite50FriendsForm", "Dungeon50RequestForm"};


	public static bool isSupportedForm(string formName)
	{
		for (int i = 0; i < _forms.Length; ++i)
		{
			if (_forms[i] == formName)
				return true;
		}
		return false;
	}

	public override string GetTypeName()
	{
		return GetTypeName(_mode);
	}
	/// <summary>
	/// Returns the empty string for Unknown; any other mode indexes _forms directly.
	/// </summary>
	public static string GetTypeName(Mode mode)
	{
		if (mode == Mode.Unknown)
			return string.Empty;
		return _forms[(int)mode];
	}
	
	/// <summary>
	/// Picks the mode from the index of the matching name, and leaves it as Unknown if no name
	/// matches. Reset runs only when the exact type is this class, so a derived class can run its
	/// own initialization instead.
	/// </summary>
	public Invite50FriendsForm(string formName)
	{
		for (int i = 0; i < _forms.Length; ++i)
		{
			if (_forms[i] == formName)
			{
				_mode = (Mode)i;
				break;
			}
		}
		// Если singleton создается для родительского класса, то инициализируем экземпляр.
		// Иначе пусть инициализация произойдет в дочернем классе.
        if (GetType() == typeof(Invite50FriendsForm))
            this.Reset();
		isDownloadedData = false;
	}
	
	/// <summary>
	/// Leaves the mode as Unknown until a Show overload assigns one.
	/// </summary>
	public Invite50FriendsForm()
	{
        if (GetType() == typeof(Invite50FriendsForm))
            this.Reset();
		isDownloadedData = false;
	}

    public ButtonWidget getInviteButton()
    {
        return _inviteButton;
    }

	/// <summary>
	/// Subscribes the list and filter listeners, centers the title text and places its icon, then
	/// loads the data and focuses the friend list.
	/// </summary>
	public override void OnActivate()
	{
		base.OnActivate();
		
		_friendsList.Listener += OnFriendsListListener;
		
		_filterEdit.Listener += OnFilterEditChangeListener;

        if (_titleInfoImage != null && _titleInfo != null)
        {
            // Centers the text in its layout box: with a layout width of 300 and a text width of
            // 200, X moves right by 50. The icon is then placed 6 units past the X of the title
            // rect's Pt01 point.
            Geom2d.Size size = _titleInfo.GetActualSize();
            _titleInfo.Position = new Geom2d.Vector(_titleInfo.Position.X + (_titleInfo.Size.Width - size.Width) / 2, _titleInfo.Position.Y);
            _titleInfo.SetActualSize();
            _titleInfoImage.Position = new Geom2d.Vector(_titleInfo.Rect.Pt01.X + 6, _titleInfoImage.Position.Y);
        }

		_init();
		Manager.Singleton.SetFocus(_friendsList);
	}
	
	protected void _init()
	{
		if (_session == null)
			return;		
		_updateData();
	}
	
	/// <summary>
	/// Central refresh, called from activation, the five-argument Show, the static updateData and
	/// the fetch callbacks. In Dungeon mode a limit of zero or less only shows the filled plank and
	/// skips loading. A limit below the ceiling selects the dungeon plank text: a limit of 10 gives
	/// IF_DungeonsFilled and 50 gives IF_FriendsFilled.
	/// </summary>
	private void _updateData()
	{
        SetupX2Info();

		if (_mode == Mode.Invite)
			_fillFriends();
		else
		{
			if (MaxUsersLimit <= 0)
			{
				_filledPlankInviteText.TextId = "IF_DungeonsFilled";
				_filledPlank.Visible = true;
			}
			else
			{
				if (MaxUsersLimit < FB_max_users)
					_filledPlankInviteText.TextId = "IF_DungeonsFilled";
				else
					_filledPlankInviteText.TextId = "IF_FriendsFilled";
				_filledPlank.Visible = false;
				_fillDungeonFriend();
			}
		}

		updateGUIState();
	}
	
	/// <summary>
	/// Works in two passes. With an empty cache it fetches in-game friends from the server,
	/// converts their hero ids to descriptions, drops restricted ones and merges in social-network
	/// friends, then marks the data as downloaded and calls _updateData again. That second pass
	/// takes the else branch and builds the widgets. The spinner and wait flag are started only
	/// inside the first server callback.
	/// </summary>
	private void _fillDungeonFriend()
	{
		if (_allFriends.Count == 0 && !WaitForData && !isDownloadedData)
		{
			_session.serverLocation.getInGameFriends((result, status) =>
			{
				WaitForData = true;
				_waitFriends.Start();
				_allFriends.Clear();
				var tempList = new List<SocialNetworkUserData>();
				_session.neighbourManager.getInfoByHeroId(result, (List<SimpleHeroDescription> frindsInfo, int sta) =>
				{
					if (restrictedFriends != null)
					{
						frindsInfo.RemoveAll(friend => { return restrictedFriends.Contains(friend.socNetworkId); });
					}
					
					foreach (SimpleHeroDescription description in frindsInfo)
					{
						var hud = new SocialNetworkUserData(description.socNetworkId)
						{
							client_id = description.clientId,
							sex = description.sex,
							online = description.isOnline,
							inBattle = description.isInBattle,
							clanchevron = description.clanChevron,
							inPatrolMode = description.isInPatrolMode,
							app_user = true,
							level = description.level,
							eloRating = description.eloRating,
							first_name = description.name,
							photo = description.avatar,
							lastDeviceType = description.lastDeviceType,
							lastDeviceSubType = description.lastDeviceSubType
						};

						tempList.Add(hud);
					}

					var snApi = GameCore.getSocialNetworkApi();
					if (snApi != null)
					{
						snApi.GetUserFriendsData((x) =>
						{
							_log.Info("Invite 50 friends: got {0} friends from social network.", x.Count);
							if (restrictedFriends != null)
							{
								x.RemoveAll(t => restrictedFriends.Contains(t.sn_uid));
							}
							// Drops social-network entries for app users already added from the
							// in-game list, so each person appears once.
							x.RemoveAll(t => t.app_user == true && tempList.Exists(f => f.sn_uid == t.sn_uid));
							
							tempList.AddRange(x);
							_allFriends.Capacity = Math.Max(tempList.Count, _allFriends.Capacity);
							_allFriends.AddRange(tempList); // гарантируем наличие
							WaitForData = false;
							isDownloadedData = true;
							_updateData();
						});
					}
					else
					{
						_allFriends.Capacity = Math.Max(tempList.Count, _allFriends.Capacity);
						_allFriends.AddRange(tempList); // гарантируем наличие
						WaitForData = false;
						isDownloadedData = true;
						_updateData();
					}
				});
			});
		}
		else
		{
			// Builds widgets only while the list is empty, so later refreshes do not add duplicate
			// items.
			if (_friendsList.GetItemCount() == 0 && _allFriends.Count > 0)
			{
				var inLocationFriends = _allFriends?.FindAll(x => !restrictedFriends.Contains(x.sn_uid));
				
				if (inLocationFriends != null)
				{
					max_users = Math.Min(MaxUsersLimit, inLocationFriends.Count);

					foreach (var friend in inLocationFriends)
					{
						FriendListItemWidget widget = new FriendListItemWidget(string.Format("{0} {1}", friend.first_name, friend.last_name), friend.sn_uid, true);
						widget.Listener = OnFriendsItemListener;
						widget.Name = string.Format("friend_item_{0}_", friend.client_id);
						_friendsList.AddItem(widget, false);
					}
				}


				_friendsList.ResizeAllItemToMaxWidth();
				_friendsList.InvalidateBound();
				_friendsList.UpdateState();
			}
			
			int amount = _friendsList.GetItemCount();
			
			// The label depends on how many friends are listed: 60 items with a limit of 50 gives
			// IF_SelectAll50 formatted with 50, while 20 items gives IF_SelectAll.
			_select50CheckBox.Text = _delabelizate(amount >= MaxUsersLimit ? "IF_SelectAll50" : "IF_SelectAll", MaxUsersLimit);
			
			// Select-all is hidden when there are zero or one items.
			_selectAllWidget.Visible = (amount > 1);
			
			
			// Reports the first list item to GotoManager, or null when the list is empty or its
			// first item is not a friend item.
			var node = _friendsList.GetItemsList().First;
			FriendListItemWidget next = null;
			if (node != null)
			{
				if (node.Value is FriendListItemWidget)
				{
					next = (FriendListItemWidget)node.Value;
				}
			}
			
			Goto.GotoManager.instance.onGetFirstInviteDungeonFriend(next);
		}
	}	
	
	/// <summary>
	/// Invite-mode counterpart of _fillDungeonFriend that uses only social-network friends. If no
	/// social-network API is available, nothing is fetched and the wait flag stays false, so the
	/// list stays empty until a later refresh finds the API.
	/// </summary>
	private void _fillFriends()
	{
		if (_allFriends.Count == 0 && !WaitForData && !isDownloadedData)
		{
			SocialNetworkApi sn = GameCore.getSocialNetworkApi();
			if (sn != null)
			{
				WaitForData = true;
				_waitFriends.Start();
				sn.GetUserFriendsData((x) =>
				{
					_log.Info("Invite 50 friends: got {0} friends from social network.", x.Count);
					_allFriends.Clear();
					x.RemoveAll(t => t.app_user == true);	// Не пытаемся пинговать таких друзей!
					// Also drops friends that the friends-bar cache already lists as invited.
					x.RemoveAll(t => (GameCore.getFriendsBarCache().GetInvitedFriends()).Contains(t.sn_uid));
					
					_allFriends.Capacity = Math.Max(x.Count, _allFriends.Capacity);
					_allFriends.AddRange(x); // гарантируем наличие
					WaitForData = false;
					isDownloadedData = true;
					_updateData();
				});
			}
		}
		else
		{
			// Same widget-building pass as the dungeon path, but without the GotoManager
			// notification.
			if (_friendsList.GetItemCount() == 0 && _allFriends.Count > 0)
			{
				var inLocationFriends = _allFriends?.FindAll(x => !restrictedFriends.Contains(x.sn_uid));
				
				if (inLocationFriends != null)
				{
					max_users = Math.Min(MaxUsersLimit, inLocationFriends.Count);

					foreach (var friend in inLocationFriends)
					{
						FriendListItemWidget widget = new FriendListItemWidget(string.Format("{0} {1}", friend.first_name, friend.last_name), friend.sn_uid, true);
						widget.Listener = OnFriendsItemListener;
						widget.Name = string.Format("friend_item_{0}_", friend.client_id);
						_friendsList.AddItem(widget, false);
					}
				}


				_friendsList.ResizeAllItemToMaxWidth();
				_friendsList.InvalidateBound();
				_friendsList.UpdateState();
			}
			
			int amount = _friendsList.GetItemCount();
			
			_select50CheckBox.Text = _delabelizate(amount >= MaxUsersLimit ? "IF_SelectAll50" : "IF_SelectAll", MaxUsersLimit);
			
			_selectAllWidget.Visible = (amount > 1);
		}
	}

    public void OnFriendsListListener(ListViewWidget theWidget, ListViewEvent theEvent, ListViewItemWidget theItem, object param)
    {
    }
	
	/// <summary>
	/// On MouseDown, moves the clicked item to the other list based on its current parent. Adding
	/// is refused once the selection reaches max_users; reaching it checks the checkbox, disables
	/// bullets and shows the filled plank. Removing an item undoes those three steps, and removing
	/// the last one disables the invite button.
	/// </summary>
	public void OnFriendsItemListener(ListViewItemWidget theWidget, ListViewItemEvent theEvent, object theParam)
	{
        if (theEvent == ListViewItemEvent.MouseDown)
        {
			FriendListItemWidget friendWidget = theWidget as FriendListItemWidget;
			if (friendWidget == null)
			{
				Goto.GotoManager.instance.onClickFriendListItemWidget(null, null);
				return;
			}
			
			Goto.GotoManager.instance.onClickFriendListItemWidget(this, friendWidget);
			
			if (friendWidget.Parent == _friendsList)
			{
				if (_selectedFriendsList.GetItemCount() < max_users)
				{
					moveItemToSelectedList(friendWidget, true);
			
					Manager.Singleton.SetFocus(_friendsList);			
					if (_selectedFriendsList.GetItemCount() == max_users)
					{
						_select50CheckBox.Checked = true;
						toggleBulletsInFriendsList(false);
						_filledPlank.Visible = true;
					}

					_inviteButton.Enabled = true;
					_inviteButton.UpdateState();
				}
			}
			else if (friendWidget.Parent == _selectedFriendsList)
			{
				moveItemToAllFriendsList(friendWidget, true);
				
				Manager.Singleton.SetFocus(_selectedFriendsList);

				if (_select50CheckBox.Checked)
				{
					_select50CheckBox.Checked = false;
					toggleBulletsInFriendsList(true);
					_filledPlank.Visible = false;
				}
			
				if (_selectedFriendsList.GetItemCount() == 0)
				{
					_inviteButton.Enabled = false;
					_inviteButton.UpdateState();
				}
			}
		}
    }
	
	/// <summary>
	/// Casts each child without checking the type, so it assumes every child of the friend list is
	/// a FriendListItemWidget.
	/// </summary>
	private void toggleBulletsInFriendsList(bool flag)
	{
		_friendsList.ForEachChild(false, x =>
		{
			FriendListItemWidget widget = x as FriendListItemWidget;
			widget.isBulletEnabled = flag;
		});
	}
	
	/// <summary>
	/// The item is removed before it is added, so it is never a child of both lists; its bullet is
	/// hidden while it is selected.
	/// </summary>
	protected void moveItemToSelectedList(FriendListItemWidget item, bool immediate)
	{
		_friendsList.RemoveItem(item);
		item.isBulletVisible = false;
		_selectedFriendsList.AddItem(item, immediate);
	}
	
	/// <summary>
	/// Applies the current filter again, so a returned item that does not match the filter text
	/// stays hidden.
	/// </summary>
	protected void moveItemToAllFriendsList(FriendListItemWidget item, bool immediate)
	{
		_selectedFriendsList.RemoveItem(item);
		item.isBulletVisible = true;
		item.Visible = checkFriendItemVisible(item);
		_friendsList.AddItem(item, immediate);
	}
	
	protected void updateListView(ListViewWidget widget)
	{
		widget.ResizeAllItemToMaxWidth();
		widget.InvalidateBound();
		widget.UpdateState();
	}
	
	/// <summary>
	/// The invite button is enabled only when there is a selection, and the spinner is visible and
	/// animated only while a fetch is pending.
	/// </summary>
	public void updateGUIState()
	{
		if (_session == null)
			return;
		
		_inviteButton.Enabled = _selectedFriendsList.GetItemCount() > 0;

		_waitFriends.Visible = WaitForData;

		{
			if (_waitFriends.Visible)
				_waitFriends.Start();
			else
				_waitFriends.Stop();
		}

		if (_friendsList != null)
			_friendsList.Invalidate();
	}
	
	/// <summary>
	/// Escape takes the same path as the close button.
	/// </summary>
	public override void KeyDown(KeyCode key)
	{
		if (key == KeyCode.Escape)
			_onClickGlobalCloseBtn();
	}

	/// <summary>
	/// In Dungeon mode it tells DungeonFriendsForm to stop waiting for requests; otherwise, if
	/// logging is on, it sends an Ignore statistics event.
	/// </summary>
	private void _onClickGlobalCloseBtn()
	{
		if (_mode == Mode.Dungeon)
		{
			DungeonFriendsForm.stopWaitForRequests();
			DungeonFriendsForm.updateGuiState();
		}
		else if (_logUserAction == true)
		{
			SocialNetworkApi snApi = GameCore.getSocialNetworkApi();

			if (snApi != null)
				snApi.SendCustomEventStatisticsJS("Ignore", "Basic", "Share", "InviteFriends", null, _session != null ? _session.playerData.description.level.ToString() : null);
		}

		Close();
	}

    /// <summary>
    /// Shows the title text and icon only when the social-network API exists and reports support
    /// for the doubled-experience feature.
    /// </summary>
    private void SetupX2Info()
    {
        SocialNetworkApi api = GameCore.getSocialNetworkApi();
        bool needDisplay = (api != null && api.IsSupportedExpX2());
        if (_titleInfo != null)
            _titleInfo.Visible = needDisplay;
        if (_titleInfoImage != null)
            _titleInfoImage.Visible = needDisplay;
    }

	/// <summary>
	/// An invite click notifies GotoManager, sends by mode and closes the form. Closing acts on the
	/// static instance, and updateGUIState afterwards still runs on this object.
	/// </summary>
	public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
	{
		base.OnButtonEvent(theButton, theEvent, theParam);
		
		if (theEvent == ButtonEvent.Click)
		{
			if (theButton.Name == "globalCloseBtn")
			{
				_onClickGlobalCloseBtn();
			}
			else if (theButton == _inviteButton)
			{
				Goto.GotoManager.instance.onClickInviteDungeonFriend();
				if (_mode == Mode.Dungeon)
				{
					_tryDungeonRequest();
				}
				else
				{
					_tryInviteFriends();
				}
				Close();
			}
			updateGUIState();
		}
	}
	
	/// <summary>
	/// Unchecking moves every selected item back to the friend list. Checking moves visible items
	/// in list order until MaxUsersLimit is reached, skipping items hidden by the filter.
	/// </summary>
	public override void OnCheckboxEvent(CheckboxWidget theCheckBox, CheckboxEvent theEvent)
	{
		base.OnCheckboxEvent(theCheckBox, theEvent);

        if (theEvent == CheckboxEvent.Changed)
		{
			Goto.GotoManager.instance.onClickFriendListItemWidget(null, null);
			
			if (_select50CheckBox.Checked == false)
			{
				// Ends only because each move removes the first child of the selected list.
				while (_selectedFriendsList.FirstChild != null)
				{
					FriendListItemWidget item = _selectedFriendsList.FirstChild.Value as FriendListItemWidget;
					if (item != null)
					{
						moveItemToAllFriendsList(item, false);
					}
				}
				
				toggleBulletsInFriendsList(true);
				updateListView(_friendsList);

				_inviteButton.Enabled = false;
				_inviteButton.UpdateState();
				
				_filledPlank.Visible = false;
				_filledPlank.UpdateState();
			}
			else
			{
				var child = _friendsList.FirstChild;
				// Stores the next node before moving the item, because the move unlinks the
				// current node.
				while (child != null && _selectedFriendsList.GetItemCount() < MaxUsersLimit)
				{
					var next = child.Next;
					FriendListItemWidget item = child.Value as FriendListItemWidget;
					if (item != null && item.Visible)
					{
						moveItemToSelectedList(item, false);
					}
					child = next;
				}

				int amount = _selectedFriendsList.GetItemCount();
				// If the filter hid some friends, fewer than max_users can be moved: with 40
				// eligible and 30 visible, max_users is 40 and amount is 30, so the checkbox is
				// unchecked again even though 30 items stay selected.
				if (amount >= max_users)
				{
					toggleBulletsInFriendsList(false);
					_filledPlank.Visible = true;
					_filledPlank.UpdateState();
				}
				else
				{
					_select50CheckBox.Checked = false;
					_select50CheckBox.UpdateState();
				}

				if (amount > 0)
				{
					_inviteButton.Enabled = true;
					_inviteButton.UpdateState();
				}
				updateListView(_selectedFriendsList);
			}
		}
	}
	
	/// <summary>
	/// An empty filter shows every item; otherwise an item stays visible if its name contains the
	/// text, ignoring case. The handler always returns true.
	/// </summary>
	protected bool OnFilterEditChangeListener(EditWidget theEdit, EditEvent theEvent, object theParam)
	{
        if (theEvent == EditEvent.Changed)
        {
			if (string.IsNullOrEmpty(theEdit.Text))
			{
				_friendsList.ForEachChild(false, x => x.Visible = true);
			}
			else
			{
				_friendsList.ForEachChild(false, x => x.Visible = checkFriendItemVisible(x as FriendListItemWidget));
			}
			updateListView(_friendsList);		
		}
		return true;
	}
	
	protected bool checkFriendItemVisible(FriendListItemWidget itm)
	{
		if (string.IsNullOrEmpty(_filterEdit.Text))
			return true;
		return itm.FriendName.IndexOf(_filterEdit.Text, StringComparison.OrdinalIgnoreCase) >= 0;
	}
	
	/// <summary>
	/// Returns ids in the order of the selected list, or null when nothing is selected.
	/// </summary>
	protected List<string> GetSelectedFriendsIds()
	{
		if (_selectedFriendsList.GetItemCount() > 0)
		{
			List<string> res = new List<string>();
			_selectedFriendsList.ForEachChild(false, x => 
			{
				FriendListItemWidget itm = x as FriendListItemWidget;
				if (itm != null)
				{
					res.Add(itm.SocNetworkId);
				}		
			});
			return res;
		}
		
		return null;
	}

	/// <summary>
	/// Reads event data from the static instance, which is still set because this runs before
	/// Close. The app-request prompt is used only for a player who is neither a game-center nor a
	/// guest user and whose selection has no in-game friend; other cases go straight to the server.
	/// A false return means the prompt did not open, so waiting stops at once.
	/// </summary>
	private void _tryDungeonRequest()
	{
		string title = TextManager.Singleton.ParseAndFormat("DF_RequestTitle");
		string message = TextManager.Singleton.ParseAndFormat("DF_RequestMessage");

		var snApi = GameCore.getSocialNetworkApi();
		var friends = GetSelectedFriendsIds();

		if (snApi != null)
		{
			string evtData = string.Empty;
			
			if (SingletonForm.eventData != null)
			{
				evtData = SingletonForm.eventData;
			}
			
			// A missing event-data string is only logged with the current node; the request still
			// goes ahead.
			if (string.IsNullOrEmpty(evtData))
				_log.Error("DungeonRequest: no extra data for dungeon in node [" + _session.playerData.description.currentNodeId.ToString() + ((Location.instance != null && Location.instance.currentNode != null) ? "=> " + Common.TextManager.Singleton.GetText(Location.instance.currentNode.label) : string.Empty) + "]");
			
			string uniqueTrackingTag = Common.Statistics.Standalone.Kontagent.Singleton.getUniqueTrackingTag();
			if (snApi.isGameCenter == false && snApi.isGuest == false && (_hasInGameFriends(friends) == false))
			{
				if (!snApi.OpenAppRequestsPrompt("Dungeon", _eventKey, friends, title, message, evtData, uniqueTrackingTag, (inviteCompleted, users) =>
				{
					if (inviteCompleted)
					{
						_dungeonInviteWithoutSN(friends, evtData, snApi, uniqueTrackingTag);
					}
					else
					{
						_log.Info("Dungeon request friends: invite cancelled or failed.");
						DungeonFriendsForm.stopWaitForRequests();
						DungeonFriendsForm.updateGuiState();
					}
				}))
				{
					DungeonFriendsForm.stopWaitForRequests();
					DungeonFriendsForm.updateGuiState();
				}
			}
			else
			{
				_dungeonInviteWithoutSN(friends, evtData, snApi, uniqueTrackingTag);
			}
		}
	}
	
	/// <summary>
	/// Returns true at the first selected id that the friends-bar cache reports as an in-game
	/// friend, and false when the cache is missing.
	/// </summary>
	private bool _hasInGameFriends(List<string> friends)
	{
		var fbc = GameCore.getFriendsBarCache();
		bool result = false;
		if (fbc != null)
		{
			foreach (string friend in friends)
			{
				if (fbc.IsInGameFriend(friend))
				{
					result = true;
					break;
				}
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Records the request on the server. On a positive timestamp it sends statistics, but only if
	/// the event data has at least two comma-separated fields.
	/// </summary>
	private void _dungeonInviteWithoutSN(List<string> friends, string evtData, SocialNetworkApi snApi, string uniqueTrackingTag)
	{
		_log.Info("Requested for dungeon {0}", friends.Count);
		_session.serverLocation.setDungeonSendedRequestsPlayers(friends, _eventKey, (timestamp, status) =>
		{
			if (timestamp > 0)
			{
				string[] eventDataArray = evtData.Split(',');
				if (eventDataArray.Length >= 2)
				{
					string users = string.Empty;
					if (friends != null && friends.Count > 0)
					{
						// Drops the first two characters of each id and joins them with commas:
						// ids "ab123" and "ab456" give "123,456".
						users = friends[0].Substring(2);
						for (int i = 1; i < friends.Count; ++i)
						{
							users += "," + friends[i].Substring(2);
						}
					}
					else
					{
						_log.Error("Users not set");
						if (friends != null)
							_log.Error("Friends count {0}", friends.Count);
					}

					snApi.SendStatisticsInfo("InviteSent", "Dungeon", new List<PostParamPair>
				         {
						new PostParamPair("sender", _session.playerData.description.heroId.ToString()),
						new PostParamPair("st2", eventDataArray[0]),
						new PostParamPair("st3", eventDataArray[1]),
						new PostParamPair("uniqueTag", uniqueTrackingTag),
						new PostParamPair("users", users)
					}, null);
				}
			}
			else
			{
				_log.Error("timestamp is {0}, status is {1}", timestamp, status);
			}
		});
	}

	
	/// <summary>
	/// Statistics default to Ignore. The invite counts as Accept only when it completed and the
	/// first returned user, with its first two characters dropped, is not "0"; in that case it also
	/// sets the session's waitForFriends flag and starts an invite check.
	/// </summary>
	private void _tryInviteFriends()
	{
		SocialNetworkApi sn = GameCore.getSocialNetworkApi();
		if (sn != null)
		{
			string title = Common.TextManager.Singleton.GetText("IF_FB_InviteTitle");
			string message = Common.TextManager.Singleton.GetText("IF_FB_InviteText");

			List<string> friends = GetSelectedFriendsIds();
			
			string uniqueTrackingTag = Common.Statistics.Standalone.Kontagent.Singleton.getUniqueTrackingTag();
			
			sn.OpenAppRequestsPrompt("Invite", null, friends, title, message, null, uniqueTrackingTag, (inviteCompleted, users) =>
			{
				string name = "Ignore";
				if (inviteCompleted)
				{
					_log.Info("Invite 50 friends: friends successfully invited.");
					if (users != null)
					{
						if (users.Count > 0)
						{
							var user = users[0];
							if (user.Length > 2 && user.Substring(2) != "0")
							{
								_session.waitForFriends = true;
								sn.CheckInvites(friends, x =>
								{
									_log.Info("Invite 50 friends: check invites completed.");
								});
								name = "Accept";
							}
						}
					}
				}
				else
				{
					_log.Info("Invite 50 friends: invite cancelled or failed.");
				}

				if (_logUserAction == true)
				{
					sn.SendCustomEventStatisticsJS(name, "Basic", "Share", "InviteFriends", null, _session != null ? _session.playerData.description.level.ToString() : null);
				}
			});
		}
	}
	
	/// <summary>
	/// Formats a text tag with the given arguments.
	/// </summary>
	private string _delabelizate(string tag, params object[] list)
	{
		return TextManager.Singleton.ParseAndFormat(tag, list);
	}
	
	/// <summary>
	/// Static method that always deactivates SingletonForm, whichever instance calls it.
	/// </summary>
	internal static void Close()
	{
        Manager.Singleton.DeactivateForm(Invite50FriendsForm.SingletonForm);
	}
	
	private static void _Clear()
	{
		Invite50FriendsForm.SingletonForm = null;
	}

	/// <summary>
	/// Clears the static reference before base deactivation, so the next Show creates a new form.
	/// </summary>
	public override void OnDeactivate()
	{
		_Clear();
		base.OnDeactivate();
	}
	
	/// <summary>
	/// Does nothing while no form is open.
	/// </summary>
	internal static void updateGuiState()
	{
		if (Invite50FriendsForm.SingletonForm != null)
			Invite50FriendsForm.SingletonForm.updateGUIState();
	}
	
	/// <summary>
	/// Refreshes the open form's data; does nothing when none is open.
	/// </summary>
	internal static void updateData()
	{
		if (Invite50FriendsForm.SingletonForm != null)
			Invite50FriendsForm.SingletonForm._updateData();
	}
}

}
