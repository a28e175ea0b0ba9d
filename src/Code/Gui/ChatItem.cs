/*
 * Plain data record for one chat message: its channel, text, sender nick and chevron, player and
 * hero ids, and a gag finish time.
 */
namespace Gui
{
  public class ChatItem
  {
    public ChatItem(uint theChannelId, string theText, string theNick, string theChevron, int thePlayerId, ulong theHeroId)
    {
      ChannelId   = theChannelId;
      Text        = theText;
      PlayerId    = thePlayerId;
      Nick        = theNick;
      Chevron     = theChevron;
      HeroId      = theHeroId;
      // The gag finish time starts at 0 for every new item and is changed only through its setter.
      GagFinishTime = 0;
    }
    
    public int GagFinishTime
    {
      get;
      set;
    }

    public uint ChannelId
    {
      get { return mChannelId; }
      set { mChannelId = value;}
    }

    public string Text
    {
      get { return mText; }
      set { mText = value;}
    }

    public string Nick
    {
      get { return mNick; }
      set { mNick = value;}
    }
    public string Chevron
    {
      get { return mChevron; }
      set { mChevron = value;}
    }

    public int PlayerId
    {
      get { return mPlayerId; }
      set { mPlayerId = value;}
    }
    
    public ulong HeroId
    {
      get { return mHeroId; }
      set { mHeroId = value;}
    }

    /// <summary>
    /// The only constructor assigns every one of these fields, so these initial sentinel values are
    /// replaced as soon as an item is built.
    /// </summary>
    protected uint mChannelId     = ChatChannel.InvalidId;
    protected string mText        = string.Empty;
    protected int mPlayerId       = -1;
    protected string mNick        = string.Empty;
    protected string mChevron     = string.Empty;
    protected ulong mHeroId       = uint.MaxValue;
  }
}
