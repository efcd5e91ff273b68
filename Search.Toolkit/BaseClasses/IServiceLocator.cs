/*
 * Maps an interface type to an implementation class through Register, and resolves services by
 * type through GetService.
 */
using System.Diagnostics.CodeAnalysis;

namespace Search.Toolkit.BaseClasses
{
  public interface IServiceLocator
  {
    #region New members
    [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
    void Register<TInterface, TClass>()
        where TInterface : class
        where TClass : class;
    #endregion New members

    T GetService<T>();
  }
}
