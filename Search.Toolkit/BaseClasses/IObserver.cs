/*
 * Declares the callback an observable uses to pass an item to an observer.
 */
namespace Search.Toolkit.BaseClasses
{
  public interface IObserver
  {
    void Update(IObservable observable, object item);
  }
}
