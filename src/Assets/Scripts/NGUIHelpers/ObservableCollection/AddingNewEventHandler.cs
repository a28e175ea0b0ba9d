namespace Newtonsoft.Json.ObservableSupport
{
  #region Using Directives


  #endregion

  /// <summary>
  /// Represents the method that handles the AddingNew event.
  /// </summary>
  public delegate void AddingNewEventHandler(object sender, AddingNewEventArgs e);
}
