using System;
using System.Linq.Expressions;

namespace Search.Toolkit.BaseClasses
{
  /// <summary>
  /// Base class of the view models; a property is named by an expression, as in
  /// OnPropertyChanged(() => Property), so renaming it keeps the notification right.
  /// </summary>
  public abstract class BaseViewModel : ObservableObject
  {
    protected void OnPropertyChanged<T>(Expression<Func<T>> property)
    {
      OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
    }
  }
}
