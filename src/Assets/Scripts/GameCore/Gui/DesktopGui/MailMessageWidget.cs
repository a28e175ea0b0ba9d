/*
 * Abstract base for a mail message row that shows the sender's avatar and name, while subclasses
 * build the body in updateMessage. _updatePlayerInfo uses _senderHeroDesc if it is already
 * present. Otherwise it asks the FriendsBarCache for the description of _senderHeroId, stores the
 * name and bracketed clan chevron, and requests the avatar through the social network API.
 * _updatePlayerInternal then fills in an anonymous name and a placeholder avatar where data is
 * missing, calls updateMessage and redraws. A subclass sets the sender id or description before
 * calling _updatePlayerInfo, and _clearPlayerData resets all of it.
 */
using UnityEngine;

namespace Gui
{
public abstract class MailMessageWidget : CustomWidget
{
	public const string TypeName = "MailMessageWidget";
	[ BindWidget("avatarImage")] protected ImageWidget _avatarImage;
	[ BindWidget("messageIcon")] protected ImageWidget _messageIcon;
	[ BindWidget("itemImage")] protected ImageWidget _itemImage;
	[ BindWidget("extraMessageImage")] protected ImageWidget _extraMessageImage;
	[ BindWidget("messageAcceptedCheckbox")] protected CheckboxWidget _messageAcceptedCheckbox;
	[ BindWidget("messageText")] protected RichTextWidget _messageText;
	[ BindWidget("acceptButton")] protected ButtonExWidget _acceptButton;
	[ BindWidget("rejectButton")] protected ButtonExWidget _rejectButton;
	[ BindWidget("sendButton")] protected ButtonExWidget _sendButton;
	[ BindWidget("itemTooltip")] protected HintAreaWidget _itemTooltip;
	protected Protocol.ObjectId _senderHeroId = Protocol.ObjectId.invalidId;
	protected string _playerName;
	protected string _clanChevron;
	protected Graphics.Image _playerAvatar = null;
	protected Protocol.SimpleHeroDescription _senderHeroDesc = null;
	protected Logic.LogicSession _session = GameCore.getSession();
	protected MailMessageWidget()
	{
	}
	
	public override void OnAddedToParent()
	{
		base.OnAddedToParent();
		// The accepted checkbox starts checked on every attach.
		_messageAcceptedCheckbox.Checked=true;
	}
	
	protected void _clearPlayerData()
	{
		_senderHeroDesc = null;
		_senderHeroId = Protocol.ObjectId.invalidId;
		_playerAvatar = null;
		_playerName = string.Empty;
		_clanChevron = string.Empty;
	}
	
	/// <summary>
	/// _updatePlayerInternal runs right away with whatever is stored, and again from the cache
	/// callback. updateMessage can therefore run twice, first with placeholders and then with real
	/// data.
	/// </summary>
	protected void _updatePlayerInfo()
	{
		if(_senderHeroDesc != null)
		{
			_updatePlayerInternal();
			return;
		}
		FriendsBarCache friendsBarCache = GameCore.getFriendsBarCache();
		if (null!=friendsBarCache) 
		{
			friendsBarCache.getSimpleHeroDesc(
			_senderHeroId, 
			(result, simpleDesc) =>
			{
				if(result)
				{
					if(simpleDesc != null)
					{
						_playerName = simpleDesc.name;
						if(!string.IsNullOrEmpty(simpleDesc.clanChevron))
						{
							// For example, chevron "ABC" becomes "[ABC]". An empty chevron leaves
							// the previous _clanChevron unchanged.
							_clanChevron = string.Concat("[", simpleDesc.clanChevron, "]");
						}
						_senderHeroDesc = simpleDesc;
						// The avatar is requested only when none is set yet. It arrives later
						// through _setAvatar, which swaps the image but does not call
						// updateMessage again.
						if(_playerAvatar == null)
						{
							GameCore.getSocialNetworkApi().LoadAvatar(
							simpleDesc.avatar, simpleDesc.sex, 
							(sender, t) => 
							{
								if(t != null && t.IsValid)
								{
									_setAvatar(t);
								}
							}, 
							true, null);
						}
					}
				}
				_updatePlayerInternal();
			});
		}
		_updatePlayerInternal();
	}
	
	private void _updatePlayerInternal()
	{
		if(string.IsNullOrEmpty(_playerName))
		{
			// This fallback is overwritten if the cache later returns a name.
			_playerName = Common.TextManager.Singleton.GetText("RMF_Anonymous");
		}
		if(_playerAvatar == null)
		{
			_setUnknownAvatar();
		}
		_avatarImage.Visible = true;
		updateMessage();
		Invalidate();
		UpdateWidgetState();
	}
	
	private void _setUnknownAvatar()
	{
		// Only the image id is set; _playerAvatar stays null, so a real avatar is still requested
		// on the next lookup.
		_avatarImage.ImageId = "textures/faces_avatars/face_female";
	}
	
	private void _setAvatar(Graphics.Image texture)
	{
		_playerAvatar = texture;
		_avatarImage.Image = _playerAvatar;
	}
	
	protected abstract void updateMessage();
	public override string GetTypeName()
	{
		return TypeName;
	}
}

}
