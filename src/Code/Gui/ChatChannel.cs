/*
 * Keeps the messages of one chat channel in a first-in, first-out queue. Each item added through
 * EnqueueItem is stamped with this channel's id, so every queued item's ChannelId matches the
 * channel that holds it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gui
{
  public class ChatChannel
  {
    public ChatChannel(uint theId)
    {
      mId = theId;
    }
    
    public Color Color
    {
      get { return mColor; }
      set { mColor = value; }
    }

    public int ItemCount
    {
      get { return mItems.Count; }
    }

    /// <summary>
    /// Returning the queue's own enumerator lets foreach run directly over a channel, from the
    /// oldest item to the newest.
    /// </summary>
    public Queue<ChatItem>.Enumerator GetEnumerator()
    {
      return mItems.GetEnumerator();
    }

    public ChatItem EnqueueItem(string theText, string theNick, string theChevron, int thePlayerId, ulong theHeroId)
    {
      ChatItem anItem = new ChatItem(mId, theText, theNick, theChevron, thePlayerId, theHeroId);

      mItems.Enqueue(anItem);
      return anItem;
    }

    /// <summary>
    /// Queue.Dequeue throws InvalidOperationException when the queue is empty, so check ItemCount
    /// before calling this.
    /// </summary>
    public ChatItem DequeueItem()
    {
      return mItems.Dequeue();
    }
    
    /// <summary>
    /// Sentinel for "no channel". ChatItem and ChatTab use it as their default id, and ChatTab uses
    /// it as its active id when it holds no channels.
    /// </summary>
    static public readonly  uint         InvalidId       = uint.MaxValue;
    public const            uint         SYSTEM_CHANNEL  = 0;
    public const            uint         BATTLE_CHANNEL  = 1;
    public const            uint         CLAN_CHANNEL    = 2;
    public const            uint         GLOBAL_CHANNEL  = 3;
    
    //кастомные канал, для системных сообщений, например, сообщений о денативе
    public const            uint         BATTLE_LOG_CHANNEL  = 4;
    
    protected Queue<ChatItem>  mItems  = new Queue<ChatItem>();
    protected Color            mColor  = Color.white;
    protected uint             mId     = InvalidId;
  }
}
