/*
 * Keeps the player's friends bar list and a cache of hero descriptions for friends and other
 * players, filled by chains of asynchronous callbacks. RequestFriends starts a load that goes from
 * the social network user and friend data through server lookups in batches of 5 and then 25. It
 * builds items into a temporary list and swaps that list into the current one at the end.
 * RequestFriendsUpdate refreshes the current items in batches of 10. Description requests for
 * unknown players are queued and sent by updateTimer, which also expires cached non-friend
 * descriptions after 300 seconds.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Common;

using ZENRAVIA.Server.Location.Neighbours;
using Protocol;
using SharedTypes;
using AI;
using ZENRAVIA.Server.Times;

public class FriendsBarCache :MonoBehaviour
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(FriendsBarCache));

	public delegate void onFriendsInfoUpdatedFunc(FriendsBarCache sender);
    /// <summary>
    /// Raised after the user lookup of a social network load, at the end of a full load and at the
    /// end of an update; Reset drops every subscriber.
    /// </summary>
    private event onFriendsInfoUpdatedFunc _onFriendsInfoUpdated;

    public void SubscribeOnFriendsInfoUpdated(onFriendsInfoUpdatedFunc callback)
    {
        _onFriendsInfoUpdated += callback;
    }

    public void UnsubscribeOnFriendsInfoUpdated(onFriendsInfoUpdatedFunc callback)
    {
        _onFriendsInfoUpdated -= callback;
    }

    /// <summary>
    /// Drops the items, both description caches, the pending callbacks and the event subscribers;
    /// clearing _callback and _callbackUpdate also releases the in-progress locks. Queued
    /// description requests, the online set and the social network data are left as they are.
    /// </summary>
    public void Reset()
    {
        _currentFriendItems = new System.Collections.Generic.List<FriendsBarItem>();
        _temporaryFriendItems = new System.Collections.Generic.List<FriendsBarItem>();
        _dictOfFriendsSHD.Clear();
        _dictOfUnknownSHD.Clear();
        _callback = null;
        _callbackUpdate = null;
        _onFriendsInfoUpdated = null;
    }

    /// <summary>
    /// Returns null without starting anything while an earlier load that was given a callback is
    /// still pending, because a non-null _callback is the in-progress flag; a call with no callback
    /// sets no flag. Otherwise it returns the current list at once, still the one from the last
    /// finished load, and the callback gets the new list later, possibly twice: first an early list
    /// when no items existed yet, then the final list.
    /// </summary>
    public List<FriendsBarItem> RequestFriends(requestFriendsDelegate callback = null)
    {
        if (_callback != null)
        {
            return null;
        }
        // Discards any partial list left by an earlier load.
        _temporaryFriendItems.Clear();

        _callback = callback;
        _callbackUpdate = null;
        SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
        // Without a ready social network API, friends come from the server's in-game list instead:
        // their social network ids become bare user records and enter the chain at the app friends
        // step, so _snUserData is not filled on this path.
        if (snApi != null && snApi.Inited())
        {
            snApi.GetUserData(new getUserDataDelegate(snGetUserDataCallback));
        }
        else
        {
            // Если api для социальных сетей не работает.
            GameCore.getSession().serverLocation.getInGameFriends((friends, status) =>
            {
                foreach(var friend in friends)
                    Debug.LogWarning(friend);
                    

                // Hero ids are resolved to descriptions only to read their social network ids.
                GameCore.getSession().neighbourManager.getInfoByHeroId(friends, (result_, i) =>
                {
                    var snIds = new List<string>();
                    var snUD = new List<SocialNetworkUserData>();
                    var strings = new List<string>();
                    foreach (var sim in result_)
                    {
                        strings.Add(sim.socNetworkId);
                        Debug.LogWarning(sim.socNetworkId);
                    }
                     

                    foreach (var str in strings)
                    {
                        snIds.Add(str);
                        snUD.Add(new SocialNetworkUserData(str));
                    }

                    // These records are filled in later, when nmGetInGameFriendsCallback matches
                    // them by social network id.
                    _snFriendsData = snUD;

                    // Passing the ids as app friends joins the main chain;
                    // snGetUserInGameFriendsIdCallback then merges the in-game list again and
                    // skips ids already queued.
                    snGetUserAppFriendsIdCallback(snIds);

                });
            }); 

            return _currentFriendItems;
        }

        // Only the social network path clears mLoading on the returned items.
        foreach (FriendsBarItem fb in _currentFriendItems)
        {
            fb.mLoading = false;
        }
        return _currentFriendItems;
    }

    /// <summary>
    /// Returns null rather than an empty list when no friend descriptions are cached; otherwise the
    /// raw values of the friend keys.
    /// </summary>
    public List<ulong> getFriendsIds()
    {
        if (_dictOfFriendsSHD.Count == 0)
            return null;
        List<ulong> result = new List<ulong>(_dictOfFriendsSHD.Count);
        foreach (ObjectId oId in _dictOfFriendsSHD.Keys)
        {
            result.Add(oId.value);
        }
        return result;
    }

    /// <summary>
    /// Hands out the live dictionary, so callers see later updates and any change they make alters
    /// the cache itself.
    /// </summary>
    public Dictionary<ObjectId, SimpleHeroDescription> getAllFriends()
    {
        // Friends
        return _dictOfFriendsSHD;
    }

    /// <summary>
    /// Picks cached friends on the given node who are online, are not the player and also have an
    /// item in the current or temporary list. Returns null, not an empty list, when none match.
    /// </summary>
    public List<SimpleHeroDescription> getOnlineNodeFriends(uint globalNodeId, int playerClientId)
    {
        List<SimpleHeroDescription> result = null;
        
        foreach (KeyValuePair<ObjectId, SimpleHeroDescription> kvpShd in _dictOfFriendsSHD)
        {
            if (kvpShd.Value.clientId != playerClientId && kvpShd.Value.isOnline && kvpShd.Value.nodeId == globalNodeId)
            {
                if (findFriendBarItem(kvpShd.Value.clientId) == null)
                    continue;

                if (result == null)
                    result = new List<SimpleHeroDescription>();
                result.Add(kvpShd.Value);
            }
        }
        return result;
    }

    /// <summary>
    /// Runs at most one pass per second of Time.time, however often it is called, so a queued
    /// request can wait up to about a second. Example: with a last pass at 9.0, calls at 10.0, 10.4
    /// and 11.1 run passes at 10.0 and 11.1. Expired descriptions are dropped before requests are
    /// sent.
    /// </summary>
    public void updateTimer()
    {
        var current = Time.time;
        if (current - _lastUpdateTime < 1.0)
            return;

        _lastUpdateTime = current;

        _updateUnknownSHDTimeouts();
        _sendHeroDescRequests();
    }

    /// <summary>
    /// Ages are measured in server unix seconds against the time stored when the entry was cached;
    /// nothing happens without a session.
    /// </summary>
    private void _updateUnknownSHDTimeouts()
    {
        if (GameCore.getSession() == null)
            return;

        System.DateTime serverTime = GameCore.getSession().serverTime;
        int ut = TimeManager.convertDateTimeToUnixTime(serverTime);

        bool cleaning = false;
        int cnt = _dictOfUnknownSHD.Count;
        foreach (KeyValuePair<ObjectId, TimeoutSHD> pair in _dictOfUnknownSHD)
        {
            // An entry expires only when strictly more than _enemySHDTimeout seconds have passed:
            // cached at 1000, it survives at 1300 and goes at 1301.
            if (ut - pair.Value.time > _enemySHDTimeout)
            {
                // Expired entries are only marked here, because removing from a dictionary while
                // enumerating it throws; cnt counts the survivors to size the new dictionary.
                pair.Value.shd = null;
                cleaning = true;
                cnt--;
            }
        }
        // The second loop copies the unmarked entries into a fresh dictionary that replaces the
        // old one.
        if (cleaning)
        {
            Dictionary<ObjectId, TimeoutSHD> dict = new Dictionary<ObjectId, TimeoutSHD>(cnt);
            foreach (KeyValuePair<ObjectId, TimeoutSHD> pair in _dictOfUnknownSHD)
            {
                if (pair.Value.shd == null)
                    continue;

                dict.Add(pair.Key, pair.Value);
            }
            _dictOfUnknownSHD = dict;
        }
    }

    /// <summary>
    /// Falls back to the timed cache when the friend key is missing or maps to null; returns null
    /// when neither cache has a description.
    /// </summary>
    public SimpleHeroDescription findSimpleHeroDesc(ObjectId heroId)
    {
        SimpleHeroDescription result = null;
        if (_dictOfFriendsSHD.TryGetValue(heroId, out result) == false
            || result == null)
        {
            TimeoutSHD record = null;
            if (_dictOfUnknownSHD.TryGetValue(heroId, out record))
            {
                if (record != null)
                    result = record.shd;
            }
        }
        return result;
    }

    /// <summary>
    /// Pairs a cached description with the server unix time it was stored, for expiry in
    /// _updateUnknownSHDTimeouts.
    /// </summary>
    public class TimeoutSHD
    {
        public int time;
        public Protocol.SimpleHeroDescription shd;
    }

    /// <summary>
    /// Seconds a non-friend description stays cached.
    /// </summary>
    const int _enemySHDTimeout = 300;

    /// <summary>
    /// Friend descriptions never expire and are replaced in place by newer data; other descriptions
    /// stay in the second dictionary until they time out or the hero becomes a friend.
    /// </summary>
    Dictionary<Protocol.ObjectId, Protocol.SimpleHeroDescription> _dictOfFriendsSHD = new Dictionary<ObjectId, SimpleHeroDescription>();
    Dictionary<Protocol.ObjectId, TimeoutSHD> _dictOfUnknownSHD = new Dictionary<ObjectId, TimeoutSHD>();

    /// <summary>
    /// Answers every queued request for this client id, whatever its forceFriend flag, and caches a
    /// non-null description with that request's flag. The index only advances when nothing was
    /// removed, so RemoveAt does not skip the element that slides into the current slot: with
    /// requests for 7, 7 and 9 and an answer for 7, index 0 is handled twice and only 9 remains.
    /// </summary>
    private void _callHeroDescRequests(Protocol.ObjectId clientId, Protocol.SimpleHeroDescription desc)
    {
        if (_heroDescRequests == null || _heroDescRequests.Count == 0)
            return;

        int count = 0;
        while (count < _heroDescRequests.Count)
        {
            heroDescRequestCallback request = _heroDescRequests[count];
            if (request.clientId == clientId)
            {
                request.call(desc);
                if (desc != null)        
                     onSetSimpleHeroDescription(desc, request.forceFriend);
                _heroDescRequests.RemoveAt(count);
            }
            else
            {
                count++;
            }
        }
    }

    /// <summary>
    /// A request with the same client id and flag takes the extra callback even when it was already
    /// sent, so one reply answers both. addNew is set when such a merge happened, and a new request
    /// is queued only otherwise.
    /// </summary>
    private void _addHeroDescRequest(Protocol.ObjectId clientId, bool forceFriend, requestHeroDescription callback)
    {
        bool addNew = false;
        foreach (heroDescRequestCallback request in _heroDescRequests)
        {
            if (request.clientId == clientId && request.forceFriend == forceFriend)
            {
                addNew = true;
                request.addCallback(clientId, forceFriend, callback);
                break;
            }
        }

        if (addNew == false)
        {
            heroDescRequestCallback request = new heroDescRequestCallback(clientId, forceFriend, callback);
            _heroDescRequests.Add(request);
        }
    }

    /// <summary>
    /// Only requests not yet sent are picked and marked active, so each is sent once however many
    /// ticks it waits. Requests that differ only in forceFriend share one id, so ids are
    /// de-duplicated and then sent in chunks of 25: 60 ids make calls of 25, 25 and 10.
    /// </summary>
    private void _sendHeroDescRequests()
    {
        if (_heroDescRequests == null || _heroDescRequests.Count == 0)
            return;

        List<heroDescRequestCallback> requests = _heroDescRequests.FindAll((request) => { return !request.bActiveRequest; });
        if (requests == null || requests.Count == 0)
            return;

        List<uint> players = new List<uint>();
        foreach (heroDescRequestCallback request in requests)
        {
            request.bActiveRequest = true;
            bool find = false;
            foreach (uint player in players)
            {
                // Ids are narrowed to uint for the server call and widened back when the reply is
                // matched.
                if (player == (uint)request.clientId.value)
                {
                    find = true;
                }
            }
            if (!find)
                players.Add((uint)request.clientId.value);
        }

        const int max_size = 25;
        while (players.Count > 0)
        {
            var size = players.Count > max_size ? max_size : players.Count;
            List<uint> list = players.GetRange(0, size);
            players.RemoveRange(0, size);
            _sendHeroDescRequest(list);
        }
    }

    /// <summary>
    /// Each chunk gets its own server call. An error is logged, but any returned heroes are still
    /// used: each one answers its requests and is removed from the chunk, and the ids left over are
    /// answered with null, so their callbacks report failure and their requests leave the queue.
    /// </summary>
    private void _sendHeroDescRequest(List<uint> players)
    {
        GameCore.getSession().neighbourManager.getInfoByClientId(players, (result, status) =>
        {
            if (status != 0 || result == null)
            {
                _log.Error("Problem while call getInfoByPlayerId");
            }

            if (result != null)
            {
                foreach (SimpleHeroDescription hero in result)
                {
                    _callHeroDescRequests(new Protocol.ObjectId((ulong)hero.clientId), hero);
                    players.Remove((uint)hero.clientId);
                }
            }

            foreach (uint clientid in players)
            {
                _callHeroDescRequests(new Protocol.ObjectId(clientid), null);
            }
        });
    }

    /// <summary>
    /// Same as the three-argument form with forceFriend false, so a fetched description is cached
    /// as a non-friend unless the hero is already a friend.
    /// </summary>
    public void getSimpleHeroDesc(ObjectId clientId, requestHeroDescription callback)
    {
        // dirty wrapper to save backward compatibility
        getSimpleHeroDesc(clientId, false, callback);
    }
    /// <summary>
    /// A cached description reaches the callback before this method returns. Otherwise the callback
    /// is queued and runs on a later updateTimer pass once the server answers, with false and null
    /// when the hero was not found.
    /// </summary>
    public void getSimpleHeroDesc(ObjectId clientId, bool forceFriend, requestHeroDescription callback)
    {
        SimpleHeroDescription shd = findSimpleHeroDesc(clientId);
        if (shd != null)
        {
            callback(true, shd);
            return;
        }

        _addHeroDescRequest(clientId, forceFriend, callback);
    }


    /// <summary>
    /// Searches the current items first, then the list being built by a load in progress.
    /// </summary>
    public FriendsBarItem findFriendBarItem(int clientId)
    {
        FriendsBarItem result = null;
        if (result == null)
            result = _getFriendBarItem(clientId, _currentFriendItems);
        if (result == null)
            result = _getFriendBarItem(clientId, _temporaryFriendItems);
        return result;
    }

    private FriendsBarItem _getFriendBarItem(int clientId, System.Collections.Generic.List<FriendsBarItem> list)
    {
        FriendsBarItem result = null;
        if (list != null)
        {
            result = list.Find(fbi => fbi.mClientId == clientId);
        }
        return result;
    }

    /// <summary>
    /// Rebuilt from the online flags at the end of each full load and adjusted item by item during
    /// an update.
    /// </summary>
    HashSet<int> _setOfNeighboursOnline = new HashSet<int>();
    public bool isNeighbourOnline(int clientId)
    {
        return _setOfNeighboursOnline.Contains(clientId);
    }

    /// <summary>
    /// Stores the user's own data and asks the server for the hero behind the user's social network
    /// id.
    /// </summary>
    public void snGetUserDataCallback( SocialNetworkUserData userData )
    {
        Debug.Log( "snGetUserDataCallback" );
        _snUserData = userData;
        var snIds = new List<string>();
        snIds.Add( userData.sn_uid );			
        GameCore.getSession().neighbourManager.getInfoBySocNetworkIds(snIds, nmGetUserDataCallback);
    }

    /// <summary>
    /// An error status stops the load here, and clearing _callback lets RequestFriends start again.
    /// The user's data is overwritten only when exactly one hero comes back with the user's social
    /// network id; the server's name and avatar win only when they are non-empty.
    /// </summary>
    public void nmGetUserDataCallback( List<SimpleHeroDescription> result, int status )
    {

        Debug.Log( "nmGetUserDataCallback" );
        if (status != 0)
        {
            Debug.LogError(string.Format("Callback nmGetUserDataCallback called with error status {0}", status)); 
            _callback = null;
            return;
        }

        if( result.Count == 1 && result[ 0 ].socNetworkId == _snUserData.sn_uid )
        {
            _snUserData.client_id = result[ 0 ].clientId;
            _snUserData.sex = result[ 0 ].sex;
            _snUserData.online = result[ 0 ].isOnline;
            _snUserData.inBattle = result[ 0 ].isInBattle;
            _snUserData.clanchevron = result[ 0 ].clanChevron;
            _snUserData.inPatrolMode = result[ 0 ].isInPatrolMode;
            _snUserData.app_user = true;
            _snUserData.level = result[ 0 ].level;
            _snUserData.eloRating = result[0].eloRating;
            _snUserData.first_name = string.IsNullOrEmpty( result[ 0 ].name ) ? _snUserData.first_name : result[ 0 ].name;
            _snUserData.photo = string.IsNullOrEmpty( result[ 0 ].avatar ) ? _snUserData.photo : result[ 0 ].avatar;
            
			_snUserData.lastDeviceType = result[ 0 ].lastDeviceType;
			_snUserData.lastDeviceSubType = result[ 0 ].lastDeviceSubType;

            _applySimpleHeroDesc(_snUserData, result[0]);
        }

        // On the first load, when no items exist yet, the callback gets an early list holding just
        // the user, before any friend is known.
        if (_currentFriendItems == null || _currentFriendItems.Count == 0)
        {
            SetItemsData();

            if (_callback != null)
                _callback(_temporaryFriendItems);
        }

        // The chain goes on with the friend list from the social network.
        SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
        if (snApi != null)
            snApi.GetUserFriendsData(new getUserFriendsDataDelegate(snGetUserFriendsDataCallback));

        if (_onFriendsInfoUpdated != null)
        {
            _onFriendsInfoUpdated(this);
        }
    }

    /// <summary>
    /// Marks every record as not an app user, so only friends the server later confirms become
    /// AppUser items and the rest become Invite items.
    /// </summary>
    public void snGetUserFriendsDataCallback( List<SocialNetworkUserData> userFriendsData )
    {
        Debug.Log( "snGetUserFriendsDataCallback, userCount: " + userFriendsData.Count + "\n" );
        _snFriendsData = userFriendsData;

        foreach( SocialNetworkUserData user_data in _snFriendsData )
        {
            user_data.app_user = false;
        }
        SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
        if (snApi != null)
            snApi.GetUserAppFriendsId(new getUserAppFriendsIdDelegate(snGetUserAppFriendsIdCallback));
    }

    public void snGetUserAppFriendsIdCallback(List<string> userAppFriends)
    {
        Debug.Log("snGetUserAppFriendsIdCallback, userCount: " + userAppFriends.Count + "\n");
        _userAppFriends = userAppFriends;

        GameCore.getSession().serverLocation.getInGameFriends(snGetUserInGameFriendsIdCallback);
    }

    /// <summary>
    /// The status is not checked. In-game friends missing from the social network list are added as
    /// bare records, and their ids are appended to the app friend queue unless already queued. The
    /// first batch takes at most 5 ids and sets _userAppFriendsFirst5, and later batches take up to
    /// 25: 32 queued ids give lookups of 5, 25 and 2.
    /// </summary>
    public void snGetUserInGameFriendsIdCallback(List<ulong> friendIds, int status)
    {
        Debug.LogWarning(" snGetUserInGameFriendsIdCallback ");

        GameCore.getSession().neighbourManager.getInfoByHeroId(friendIds, (result_, i) =>
        {
            foreach (var shd in result_)
            {
                if (!_snFriendsData.Exists(snud_ => snud_.sn_uid == shd.socNetworkId))
                    _snFriendsData.Add(new SocialNetworkUserData(shd.socNetworkId));
            }
            _userIngameFriends = result_.Select(snid => snid.socNetworkId).ToList();

            _userAppFriends.AddRange(_userIngameFriends.FindAll(friendId => !_userAppFriends.Contains(friendId)));
            
            int count = Mathf.Min(5, _userAppFriends.Count);
            List<string> socialIds = _userAppFriends.GetRange(0, count);
            _userAppFriends.RemoveRange(0, count);
            
            _userAppFriendsFirst5 = true;
            GameCore.getSession().neighbourManager.getInfoBySocNetworkIds(socialIds, nmGetInGameFriendsCallback);
        });
    }

    /// <summary>
    /// Each reply asks for the next batch itself, so lookups run one after another until the queue
    /// is empty. On an error status the load stops and the lock is released, with any partial items
    /// left in the temporary list.
    /// </summary>
    public void nmGetInGameFriendsCallback(List<SimpleHeroDescription> result, int status)
    {
        if (status != 0)
        {
            Debug.LogError(string.Format("Callback nmGetInGameFriendsCallback called with error status {0}", status));
            _callback = null;
            return;
        }

        if (result != null)
        {
            foreach( SimpleHeroDescription shd in result )
            {
                // Replies are matched by social network id; heroes without a record are ignored,
                // and each matched one is also cached as a friend.
                SocialNetworkUserData snud = _snFriendsData.Find(delegate( SocialNetworkUserData snud_ ) { return shd.socNetworkId == snud_.sn_uid; } );
				if( snud != null ) 
				{
					snud.client_id = shd.clientId;
					snud.sex = shd.sex;
					snud.online = shd.isOnline;
                    snud.inBattle = shd.isInBattle;
                    snud.inPatrolMode = shd.isInPatrolMode;
                    snud.app_user = true;
                    snud.level = shd.level;
                    snud.eloRating = shd.eloRating;
                    snud.first_name = string.IsNullOrEmpty(shd.name) ? snud.first_name : shd.name;
                    snud.clanchevron = shd.clanChevron;
                    snud.photo = string.IsNullOrEmpty(shd.avatar) ? snud.photo : shd.avatar;
                    snud.lastDeviceType = shd.lastDeviceType;
                    snud.lastDeviceSubType = shd.lastDeviceSubType;

                    _applySimpleHeroDesc(snud, shd);
                }
            }
        }

        if( _userAppFriends.Count > 0 )
        {
            // Once more batches follow the first one, the temporary list is rebuilt a single time,
            // so findFriendBarItem can already see the first friends.
            if (_userAppFriendsFirst5)
            {
                _userAppFriendsFirst5 = false;
                SetItemsData();
            }

            int count = Mathf.Min( 25, _userAppFriends.Count );
            List<string> socialIds = _userAppFriends.GetRange( 0, count );
            _userAppFriends.RemoveRange( 0, count);
            GameCore.getSession().neighbourManager.getInfoBySocNetworkIds( socialIds, nmGetInGameFriendsCallback );
        }
        else
        {
            // Final step: the online set and the count of app friends are rebuilt from all
            // records, and the count goes to the server only when it differs from the last one
            // sent.
            _setOfNeighboursOnline.Clear();
            int fChange = 0;
            foreach (SocialNetworkUserData friendData in _snFriendsData)
            {
                if (friendData.online)
                {
                    _setOfNeighboursOnline.Add(friendData.client_id);
                }

                if (friendData.app_user)
                {
                    fChange++;
                }
            }

            if (_friendsCount != fChange)
            {
                Debug.Log("Friends = " + fChange);
                _friendsCount = fChange;

                var session = GameCore.getSession();
                if (session != null)
                {
                    session.sendFriendsCount(fChange);
                }
                else
                    Debug.LogError("Session is NULL!!! Ahtung!!!");
            }
			
			_userAppFriendsFirst5 = false;
			SetItemsData();

            // The finished temporary list becomes the current list and a fresh temporary list is
            // started.
            _currentFriendItems = _temporaryFriendItems;
            _temporaryFriendItems = new List<FriendsBarItem>();

			if( _callback != null )
                _callback(_currentFriendItems);

            // Clearing _callback ends the load and lets RequestFriends run again; the social
            // network data is dropped because the items now hold it.
            _snUserData = null;
            _snFriendsData = null;
            _callback = null;

            if (_onFriendsInfoUpdated != null)
            {
                _onFriendsInfoUpdated(this);
            }
        }
    }

    /// <summary>
    /// Rebuilds the temporary list from scratch: the user first, always shown online with status
    /// User, then one item per friend record, AppUser when the server confirmed the friend and
    /// Invite otherwise. Either part is skipped when its data is null.
    /// </summary>
    private void SetItemsData()
    {
        Debug.Log( "Set Items Data" );

        _temporaryFriendItems.Clear();

        if (_snUserData != null)
        {
            _temporaryFriendItems.Add(new FriendsBarItem(
                _snUserData.sn_uid,
                _snUserData.client_id,
                FriendsBarItem.ItemStatus.User,
                _snUserData.last_name,
                _snUserData.first_name,
                _snUserData.clanchevron,
                _snUserData.sex,
                true,
                _snUserData.inBattle,
                _snUserData.inPatrolMode,
                _snUserData.level,
                _snUserData.eloRating,
                _snUserData.photo,
                _snUserData.lastDeviceType,
                _snUserData.lastDeviceSubType,
                false));
        }
        else
        {
            Debug.Log("User is None");
        }


        if (_snFriendsData != null)
        {
            foreach (SocialNetworkUserData snud in _snFriendsData)
            {
                _temporaryFriendItems.Add(new FriendsBarItem(
                    snud.sn_uid,
                    snud.client_id,
                    snud.app_user ? FriendsBarItem.ItemStatus.AppUser : FriendsBarItem.ItemStatus.Invite,
                    snud.last_name,
                    snud.first_name,
                    snud.clanchevron,
                    snud.sex,
                    snud.online,
                    snud.inBattle,
                    snud.inPatrolMode,
                    snud.level,
                    snud.eloRating,
                    snud.photo,
                    snud.lastDeviceType,
                    snud.lastDeviceSubType,
                    false));
            }
        }
        else
        {
            Debug.Log("Friends is None");
        }
    }

    /// <summary>
    /// Refused while a full load with a callback or another update is running. Otherwise it
    /// snapshots the social network ids of the current items and refreshes them in batches of 10,
    /// each reply asking for the next: 23 items give lookups of 10, 10 and 3.
    /// </summary>
    public bool RequestFriendsUpdate(requestFriendsUpdateDelegate callbackUpdate)
    {
        if (_callback != null)
        {
            return false; // Блокируем операцию, если она выполняется.
        }
        if (_callbackUpdate != null)
        {
            return false;
        } // Блокируем операцию, если она выполняется.

        _callbackUpdate = callbackUpdate;
        _updateUserAppFriends = new List<string>();
        foreach (FriendsBarItem fbi in _currentFriendItems)
        {
            _updateUserAppFriends.Add(fbi.mSocNetId);    
        }

        int count = Mathf.Min(10, _updateUserAppFriends.Count);
        List<string> socialIds = _updateUserAppFriends.GetRange(0, count);
        _updateUserAppFriends.RemoveRange(0, count);

        GameCore.getSession().neighbourManager.getInfoBySocNetworkIds(socialIds, nmFriendsUpdateCallback);

        return true;
    }

    /// <summary>
    /// Updates matching items in place, so the callback gets the same current list, and keeps the
    /// online set in step per item. Every returned description is cached as a friend, even when no
    /// item matches. An error status ends the update and releases its lock without calling back.
    /// </summary>
    public void nmFriendsUpdateCallback(List<SimpleHeroDescription> result, int status)
    {
        if (status != 0)
        {
            Debug.LogError(string.Format("Callback nmFriendsUpdateCallback called with error status {0}", status));
            _callbackUpdate = null;
            return;
        }

        if (result != null)
        {
            foreach (SimpleHeroDescription shd in result)
            {
                FriendsBarItem fbi = _currentFriendItems.Find(fbi_ => shd.socNetworkId == fbi_.mSocNetId);
                if (fbi != null)
                {
                    fbi.mOnline = shd.isOnline;
                    fbi.mInBattle = shd.isInBattle;
                    fbi.mInPatrolMode = shd.isInPatrolMode;
                    fbi.mLevel = shd.level;
					fbi.mLastDeviceType = shd.lastDeviceType;
					fbi.mLastDeviceSubType = shd.lastDeviceSubType;
                    fbi.mClanChevron = shd.clanChevron;

                    if (fbi.mOnline)
                        _setOfNeighboursOnline.Add(fbi.mClientId);
                    else
                        _setOfNeighboursOnline.Remove(fbi.mClientId);
                }
                onSetSimpleHeroDescription(shd, true);
            }
        }

        if (_updateUserAppFriends.Count > 0)
        {          
            int count = Mathf.Min(10, _updateUserAppFriends.Count);
            List<string> socialIds = _updateUserAppFriends.GetRange(0, count);
            _updateUserAppFriends.RemoveRange(0, count);
            GameCore.getSession().neighbourManager.getInfoBySocNetworkIds(socialIds, nmFriendsUpdateCallback);
        }
        else
        {
            if (_callbackUpdate != null)
                _callbackUpdate(_currentFriendItems);

            _callbackUpdate = null;

            if (_onFriendsInfoUpdated != null)
            {
                _onFriendsInfoUpdated(this);
            }
        }    
    }

    /// <summary>
    /// Stops this component's coroutines through QuitManager.TryDo when the application quits.
    /// </summary>
    void OnApplicationQuit()
    {
        QuitManager.TryDo(delegate () { StopAllCoroutines(); });
    }

    /// <summary>
    /// Sets the record's last name to the localized text for the hero's PvP title, or to an empty
    /// string without a session, then caches the description as a friend.
    /// </summary>
    private void _applySimpleHeroDesc(SocialNetworkUserData snUserData, SimpleHeroDescription shd)
    {
        var session = GameCore.getSession();
        if (session != null)
        {
            snUserData.last_name = TextManager.Singleton.GetText("AS_PvP_Title_" + shd.title);
        }
        else
            snUserData.last_name = string.Empty;

        onSetSimpleHeroDescription(shd, true);
    }

    /// <summary>
    /// forceFriend inserts or replaces the description among friends, an existing friend is
    /// refreshed even without the flag, and anything else goes into the timed cache stamped with
    /// the server unix time. Removing the id from the timed cache first keeps the Add below from
    /// throwing on a duplicate key and drops a stale copy when a hero becomes a friend.
    /// </summary>
    public void onSetSimpleHeroDescription(SimpleHeroDescription shd, bool forceFriend)
    {
        if (shd == null)
            return;

        _dictOfUnknownSHD.Remove(shd.heroId);

        if (forceFriend == true)
        {
            if (_dictOfFriendsSHD.ContainsKey(shd.heroId))
                _dictOfFriendsSHD[shd.heroId] = shd;
            else
                _dictOfFriendsSHD.Add(shd.heroId, shd);
        }
        else if (_dictOfFriendsSHD.ContainsKey(shd.heroId))
        {
            _dictOfFriendsSHD[shd.heroId] = shd;
        }
        else
        {
            System.DateTime serverTime = GameCore.getSession().serverTime;
            int ut = TimeManager.convertDateTimeToUnixTime(serverTime);
            TimeoutSHD record = new TimeoutSHD();
            record.shd = shd;
            record.time = ut;
            _dictOfUnknownSHD.Add(shd.heroId, record);
        }
    }

    /// <summary>
    /// One queued lookup for a client id and forceFriend flag, holding every callback that waits on
    /// it; bActiveRequest is set once the lookup has been sent.
    /// </summary>
    private class heroDescRequestCallback
    {
        public bool forceFriend = false;
        public Protocol.ObjectId clientId = Protocol.ObjectId.invalidId;
        public bool bActiveRequest = false;
        public System.Collections.Generic.List<requestHeroDescription> callbackList = new System.Collections.Generic.List<requestHeroDescription>();
        public heroDescRequestCallback(Protocol.ObjectId clientId, bool forceFriend, requestHeroDescription callback)
        {
            this.clientId = clientId;
            this.callbackList = new System.Collections.Generic.List<requestHeroDescription>();
            this.callbackList.Add(callback);
            this.forceFriend = forceFriend;
        }
        /// <summary>
        /// Ignores an invalid id, a different id or flag, and a request whose callback list is
        /// empty.
        /// </summary>
        public void addCallback(Protocol.ObjectId clientId, bool forceFriend, requestHeroDescription callback)
        {
            if (clientId == Protocol.ObjectId.invalidId) 
                return;

            if (this.clientId != clientId || this.forceFriend != forceFriend || (this.callbackList.Count == 0) )
                return;

            callbackList.Add(callback);
        }
        /// <summary>
        /// Each callback gets true with the description, or false with null.
        /// </summary>
        public void call(Protocol.SimpleHeroDescription desc)
        {
            foreach (var callback in callbackList)
            {
                if (callback != null)
                    callback(!(desc == null), desc);
            }
        }
    };
    
    /// <summary>
    /// Waiting and sent lookups; a request leaves only when _callHeroDescRequests answers it.
    /// </summary>
    List<heroDescRequestCallback> _heroDescRequests = new List<heroDescRequestCallback>();

    List<FriendsBarItem> _currentFriendItems = new List<FriendsBarItem>();
    List<FriendsBarItem> _temporaryFriendItems = new List<FriendsBarItem>();

    /// <summary>
    /// A non-null _callback marks a running full load and _callbackUpdate a running update; each
    /// blocks new requests until cleared.
    /// </summary>
    requestFriendsDelegate _callback = null;
    requestFriendsUpdateDelegate _callbackUpdate = null;

	private List<string> _invitedFriends = null; // Лист vkId приглашенных друзей.

    private int _friendsCount; // Количество друзей

    private List<string> _userAppFriends; // Друзья, которые уже играют.
    private List<string> _updateUserAppFriends; // Друзья, которые уже играют.
    private List<string> _userIngameFriends;

    private System.Collections.Generic.List<SocialNetworkUserData> _snFriendsData;
    private SocialNetworkUserData _snUserData;
    /// <summary>
    /// Set after the first batch of at most 5, so the next reply builds items early.
    /// </summary>
    private bool _userAppFriendsFirst5 = false;
    /// <summary>
    /// Time.time of the last updateTimer pass.
    /// </summary>
    private double _lastUpdateTime = 0;

	public List<string> GetInvitedFriends()
	{
		return _invitedFriends;
	}

	internal void SetInvitedFriends(List<string> invites)
	{
		this._invitedFriends = invites;
	}
    /// <summary>
    /// Adds only when a list was set through SetInvitedFriends, and skips null or empty ids and
    /// ones already present.
    /// </summary>
    internal void addInvitedFriends(List<string> socNetworkIds)
    {
        if (socNetworkIds == null || socNetworkIds.Count == 0)
            return;

        foreach (var socnetId in socNetworkIds)
        {
            _addInvitedFriend(socnetId);
        }
    }

    private void _addInvitedFriend(string socNetworkId)
    {
        if (string.IsNullOrEmpty(socNetworkId))
            return;

        if (_invitedFriends != null && _invitedFriends.IndexOf(socNetworkId) < 0)
        {
            _invitedFriends.Add(socNetworkId);
        }
    }

    /// <summary>
    /// False until a load has reached the in-game friends step.
    /// </summary>
    public bool IsInGameFriend(string socNetworkId)
    {
        return _userIngameFriends != null && _userIngameFriends.Contains(socNetworkId);
    }

    /// <summary>
    /// Checks only the current items, which on the social network path also hold the user's own
    /// item, so the player's own id can match too.
    /// </summary>
    public bool IsFriend(int clientID)
    {
        return _currentFriendItems.Exists(friend => friend.mClientId == clientID);
    }
}
