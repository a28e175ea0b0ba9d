using System.Collections.Generic;
using SharedTypes;

// The callbacks of FriendsBarCache.

/// <summary>The friends bar items, once the friends are known (FriendsBarCache.RequestFriends).</summary>
public delegate void requestFriendsDelegate(List<FriendsBarItem> items);

/// <summary>The friends bar items, once they are updated (FriendsBarCache.RequestFriendsUpdate).</summary>
public delegate void requestFriendsUpdateDelegate(List<FriendsBarItem> items);

/// <summary>A hero's short description: whether it was found, and the description (null if not).</summary>
public delegate void requestHeroDescription(bool result, Protocol.SimpleHeroDescription desc);
