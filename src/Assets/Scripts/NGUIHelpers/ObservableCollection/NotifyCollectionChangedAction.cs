namespace Newtonsoft.Json.ObservableSupport
{
  /// <summary>
  /// A list of actions that cause a collection change
  /// </summary>
  public enum NotifyCollectionChangedAction
  {
    /// <summary>
    /// One or more items were added to the collection.
    /// </summary>
    Add,

    /// <summary>
    /// One or more items were removed from the collection.
    /// </summary>
    Remove,

    /// <summary>
    /// One or more items were replaced from the collection.
    /// </summary>
    Replace,

    /// <summary>
    /// One or more items were moved within the collection.
    /// </summary>
    Move,

    /// <summary>
    /// The content of the collection changed dramatically.
    /// </summary>
    Reset
  }
}
