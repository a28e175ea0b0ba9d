namespace Newtonsoft.Json.ObservableSupport
{
    #region Using Directives


  #endregion

  /// <summary>
  /// Signature for event handler for CollectionChanged event
  /// listeners.
  /// </summary>
  public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);
}
