/*
 * Declares a contract with one event, PropertyChanging, for PropertyChangingEventHandler
 * subscribers.
 */
namespace Newtonsoft.Json.ObservableSupport
{
  using System.ComponentModel;

  public interface INotifyPropertyChanging
  {
    event PropertyChangingEventHandler PropertyChanging;
  }
}
