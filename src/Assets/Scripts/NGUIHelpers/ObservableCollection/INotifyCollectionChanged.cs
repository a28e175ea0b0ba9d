/*
 * Contract for types that raise CollectionChanged to NotifyCollectionChangedEventHandler
 * subscribers.
 */
namespace Newtonsoft.Json.ObservableSupport
{
  #region Using Directives


  #endregion

  public interface INotifyCollectionChanged
  {
    event NotifyCollectionChangedEventHandler CollectionChanged;
  }
}
