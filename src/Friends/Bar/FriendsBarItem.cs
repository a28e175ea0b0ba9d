using System;
using System.Collections.Generic;
using Common.Logger;
using Protocol;
using RPG;
using SharedTypes;

/// <summary>
/// One entry of the friends bar (FriendsBarCache, FriendsWidget, FriendItemWidget): a social-network friend,
/// the player himself or an invite slot, with his game state, portrait and, in a battle, his friend spell.
/// </summary>
public class FriendsBarItem
{
    private static readonly Logger _Log = Logger.get(typeof(FriendsBarItem));

    /// <summary>Who the entry is.</summary>
    public enum ItemStatus
    {
        /// <summary>The player himself.</summary>
        User,
        /// <summary>A friend the bar leaves out.</summary>
        Friend,
        /// <summary>A friend who doesn't play yet: can be invited.</summary>
        Invite,
        /// <summary>A friend who plays the game (on the platform or in the game).</summary>
        AppUser,
    }

    /// <summary>State of the friend's spell button in a battle.</summary>
    public enum AbilityState
    {
        Friend,
        Enabled,
        Disabled,
        Active,
        Cooldown,
        EnemyTurn,
        Used,
        UsedDay,
        UsedAllBattle,
    }

    public string mSocNetId;
    public int mClientId;
    public ItemStatus mStatus;
    /// <summary>PvP title text.</summary>
    public string mTitle;
    public string mName;
    public string mClanChevron;
    public int mSex;
    public bool mOnline;
    public bool mInBattle;
    public bool mInPatrolMode;
    public uint mLevel;
    public double eloRating;
    /// <summary>Portrait url.</summary>
    public string mPhoto;
    public DEVICE_TYPE mLastDeviceType;
    public int mLastDeviceSubType;
    public bool mHasGift;
    public bool mSendingGift;
    /// <summary>The portrait is being loaded.</summary>
    public bool mLoading;
    public Graphics.Image mTexture;

    public AbilityState mState = AbilityState.Friend;
    /// <summary>The friend spell he lends in a battle.</summary>
    public AbilityBase mAbility;
    public bool mSpellOnline;

    public ObjectId heroId { get; private set; }

    public FriendsBarItem(string socNetId, int clientId, ItemStatus status, string title, string name, string clanChevron,
        int sex, bool online, bool inBattle, bool inPatrolMode, uint level, double eloRating, string photo,
        DEVICE_TYPE lastDeviceType, int lastDeviceSubType, bool hasGift)
    {
        mSocNetId = socNetId;
        mClientId = clientId;
        mStatus = status;
        mTitle = title;
        mName = name;
        mClanChevron = clanChevron;
        mSex = sex;
        mOnline = online;
        mInBattle = inBattle;
        mInPatrolMode = inPatrolMode;
        mLevel = level;
        this.eloRating = eloRating;
        mPhoto = photo;
        mLastDeviceType = lastDeviceType;
        mLastDeviceSubType = lastDeviceSubType;
        mHasGift = hasGift;
        heroId = ObjectId.invalidId;
    }

    public void setHeroId(ObjectId id)
    {
        heroId = id;
    }

    /// <summary>Loads the portrait (once at a time) and calls onLoaded when it is set.</summary>
    public void UpdateTexture(Action onLoaded)
    {
        if (mLoading)
        {
            return;
        }
        SocialNetworkApi api = GameCore.getSocialNetworkApi();
        if (api == null)
        {
            _Log.Error("FriendsBarItem.UpdateTexture(): no social network api");
            return;
        }
        mLoading = true;
        api.LoadAvatar(mPhoto, mSex, delegate(object param, Graphics.Image texture)
        {
            mLoading = false;
            mTexture = texture;
            if (onLoaded != null)
            {
                onLoaded();
            }
        }, true, null);
    }
}
