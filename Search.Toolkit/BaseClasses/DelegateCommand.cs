using System;
using System.Windows.Input;

namespace Search.Toolkit.BaseClasses
{
  /// <summary>
  /// A command that runs an action; it can always execute.
  /// </summary>
  public class DelegateCommand : ICommand
  {
    private readonly Action _execute;

    public DelegateCommand(Action execute)
    {
      _execute = execute;
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter)
    {
      return true;
    }

    public void Execute(object parameter)
    {
      _execute();
    }
  }

  /// <summary>
  /// A command that runs an action with the command parameter; it can always execute.
  /// </summary>
  public class DelegateCommand<T> : ICommand
  {
    private readonly Action<T> _execute;

    public DelegateCommand(Action<T> execute)
    {
      _execute = execute;
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter)
    {
      return true;
    }

    public void Execute(object parameter)
    {
      _execute((T)parameter);
    }
  }
}
