namespace Search.Toolkit.BaseClasses
{
  /// <summary>
  /// A source of notifications that an IObserver receives.
  /// </summary>
  public interface IObservable
  {
  }
}
