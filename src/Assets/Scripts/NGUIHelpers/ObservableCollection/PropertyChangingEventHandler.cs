/*
 * Handler signature pairing a sender with PropertyChangingEventArgs for PropertyChanging events.
 */
namespace Newtonsoft.Json.ObservableSupport
{
  #region Using Directives

  using System.ComponentModel;

  #endregion

  public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);
}
