using System.ComponentModel;

namespace Search.Toolkit.BaseClasses
{
  /// <summary>
  /// Base class that raises PropertyChanged for a property given by name.
  /// </summary>
  public abstract class ObservableObject : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}
