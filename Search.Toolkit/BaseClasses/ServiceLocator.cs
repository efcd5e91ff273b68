using System;
using System.Collections.Generic;

namespace Search.Toolkit.BaseClasses
{
  /// <summary>
  /// The program's service locator: one instance of each registered interface, created from its
  /// registered class on the first request.
  /// </summary>
  public class ServiceLocator : IServiceLocator
  {
    private static readonly ServiceLocator _instance = new ServiceLocator();
    private readonly Dictionary<Type, Type> _registrations = new Dictionary<Type, Type>();
    private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

    public static ServiceLocator Instance
    {
      get { return _instance; }
    }

    public void Register<TInterface, TClass>()
        where TInterface : class
        where TClass : class
    {
      lock (_services)
      {
        _registrations[typeof(TInterface)] = typeof(TClass);
      }
    }

    /// <summary>
    /// Returns the default value for an interface that was never registered.
    /// </summary>
    public T GetService<T>()
    {
      lock (_services)
      {
        object service;
        Type serviceClass;
        if (!_services.TryGetValue(typeof(T), out service) && _registrations.TryGetValue(typeof(T), out serviceClass))
        {
          service = Activator.CreateInstance(serviceClass);
          _services[typeof(T)] = service;
        }

        return (T)service;
      }
    }
  }
}
