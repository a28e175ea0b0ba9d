/*
 * A chat tab groups a list of channel ids, and one of them is the active channel. It also mirrors
 * its label and tooltip text onto an optional button widget. The id list is kept in ascending
 * order, because ActiveChannelId, AddChannel, RemoveChannel and ContainChannel all locate ids with
 * List.BinarySearch.
 */
using System;
using System.Collections.Generic;

namespace Gui
{
  public class ChatTab
  {
    /// <summary>
    /// A tab built this way starts empty with an active id of InvalidId, so the first channel added
    /// becomes the active one.
    /// </summary>
    public ChatTab()
    {
      mChannelIds.Clear();
      mWidget = null;
    }

    /// <summary>
    /// A one-element list is already sorted. The label is resolved through TextManager by the
    /// TextId setter.
    /// </summary>
    public ChatTab(uint theChannelId, string theNameId)
    {
      mChannelIds.Add(theChannelId);
      mActiveChannelId = theChannelId;
      TextId = theNameId;
      mWidget = null;
    }

    public List<uint> ChannelIds
    {
      get { return mChannelIds; }
    }

    public int ChannelCount
    {
      get { return mChannelIds.Count; }
    }

    public uint ActiveChannelId
    {
      get { return mActiveChannelId; }
      set
      {
        // Ids that are not in this tab are ignored silently, so the active id always stays a
        // member of the list or InvalidId.
        int anIndex = mChannelIds.BinarySearch(value);
        if (anIndex >= 0)
          mActiveChannelId = value;
      }
    }

    /// <summary>
    /// Write-only. It stores the localized text for the given id and pushes it to the widget if one
    /// is attached.
    /// </summary>
    public string TextId
    {
      set
      {
        mText = Common.TextManager.Singleton.GetText(value);

        if (mWidget != null)
          mWidget.Text = mText;
      }
    }

    public string Text
    {
      get { return mText; }
      set 
      { 
        mText = value;

        if (mWidget != null)
          mWidget.Text = mText;
      }
    }
    
    public string ToolTipText
    {
      get{ return mToolTipText; }
      set
      {
        mToolTipText = value;
        if (mWidget != null)
          mWidget.ToolTip.Text = mToolTipText;
      }
    }
    
    public string ToolTipTextId
    {
      set
      {
        mToolTipText = Common.TextManager.Singleton.GetText(value);

        if (mWidget != null)
          mWidget.ToolTip.Text = mToolTipText;
      }
    }

    /// <summary>
    /// Assigning a widget does not copy the current text or tooltip onto it. Only later writes to
    /// Text, TextId, ToolTipText or ToolTipTextId reach the widget.
    /// </summary>
    public AnimatedButtonWidget Widget
    {
      get { return mWidget; }
      set { mWidget = value; }
    }

    public bool AnimationEnabled
    {
      get { return mIsAnimated; }
      set { mIsAnimated = value; }
    }

    public bool HideEnabled
    {
      get { return mHideEnabled; }
      set { mHideEnabled = value; }
    }

    /// <summary>
    /// Returns false for a duplicate id. Otherwise it appends the id and re-sorts, so adding 2 to
    /// {1,3} gives {1,2,3}.
    /// </summary>
    public bool AddChannel(uint theChannelId)
    {
      if (mChannelIds.BinarySearch(theChannelId) >= 0) 
        return false;
    
      mChannelIds.Add(theChannelId);
      mChannelIds.Sort();

      if (mActiveChannelId == ChatChannel.InvalidId)
        mActiveChannelId = theChannelId;

      return true;
    }

    public bool RemoveChannel(uint theChannelId)
    {
      int anIndex = mChannelIds.BinarySearch(theChannelId);
      if (anIndex < 0)
        return false;

      mChannelIds.RemoveAt(anIndex);
      // If the removed id was the active one, the largest remaining id takes over. For example,
      // removing active 2 from {0,2,3} leaves {0,3} with 3 active, and an emptied tab gets
      // InvalidId.
      if (theChannelId == mActiveChannelId)
      {
        if (mChannelIds.Count > 0)
          mActiveChannelId = mChannelIds[mChannelIds.Count - 1];
        else
          mActiveChannelId = ChatChannel.InvalidId;
      }

      return true;
    }

    public bool ContainChannel(uint theChannelId)
    {
      return mChannelIds.BinarySearch(theChannelId) >= 0;
    }

    protected AnimatedButtonWidget mWidget;
    protected List<uint>  mChannelIds      = new List<uint>(1); // !!! .BinarySearch
    protected string      mText            = string.Empty;
    protected string      mToolTipText     = string.Empty;
    protected uint        mActiveChannelId = ChatChannel.InvalidId;

    protected bool        mHideEnabled     = false;
    protected bool        mIsAnimated      = false;
  }
}
