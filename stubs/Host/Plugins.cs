// Stands in for the host application's plug-in contracts and its object builder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;

namespace Finkit.ManicTime.Shared.Plugins
{
    /// <summary>Marks a class that the host builds when it loads a plug-in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);
    }
}

namespace Finkit.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>();
    }
}

namespace Finkit.ManicTime.Shared.ObjectBuilding
{
    public interface IObjectBuilder
    {
        T Build<T>();
    }

    /// <summary>
    /// Keeps what plug-ins register and builds a class by resolving its widest public constructor
    /// from what is registered; an unregistered class is built the same way.
    /// </summary>
    public class ServiceContainer : Plugins.IServiceRegistry, IServiceLocator, IObjectBuilder
    {
        private readonly Dictionary<Type, List<object>> instances = new Dictionary<Type, List<object>>();

        public ServiceContainer()
        {
            RegisterInstance<Plugins.IServiceRegistry>(this);
            RegisterInstance<IServiceLocator>(this);
            RegisterInstance<IObjectBuilder>(this);
        }

        public void RegisterInstance<T>(T instance)
        {
            if (!instances.TryGetValue(typeof(T), out List<object> list))
                instances[typeof(T)] = list = new List<object>();
            list.Add(instance);
        }

        public IEnumerable<T> GetAllInstances<T>() =>
            instances.TryGetValue(typeof(T), out List<object> list) ? list.Cast<T>() : Enumerable.Empty<T>();

        public T GetInstance<T>() => (T)GetInstance(typeof(T));

        public T Build<T>() => (T)Build(typeof(T));

        private object GetInstance(Type type) =>
            instances.TryGetValue(type, out List<object> list) ? list[list.Count - 1] : Build(type);

        private object Build(Type type)
        {
            ConstructorInfo constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new InvalidOperationException($"{type} has no public constructor to build it with.");
            object[] arguments = constructor.GetParameters().Select(p => GetInstance(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
