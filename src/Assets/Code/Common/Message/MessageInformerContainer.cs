/*
 * Keeps every added message in a list and, when a widget has been attached, also shows the newest
 * text on it.
 */
using System.Collections.Generic;
using Gui;

namespace Common
{
  public class MessageInformerContainer
  {
    MessageInformerWidget _informer;
    List<string>          _msgContent = new List<string>();

    public List<string> getContent()
    {
      return _msgContent;
    }

    public void setInformer( MessageInformerWidget informer )
    {
      _informer = informer;
    }

    public void addMessage( string text )
    {
      _msgContent.Add( text );
      // The message is stored even without a widget.
      if (null == _informer)
        return;

      _informer.setText( text );
    }

    public void removeFirst()
    {
      // Removing from an empty list does nothing.
      if (_msgContent.Count > 0)
      {
        _msgContent.RemoveAt(0);
      }
    }
  }
}
