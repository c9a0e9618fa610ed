// Stands in for the host application's plug-in contracts and its object builder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Plugins;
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

        /// <summary>Registers one instance of T, built when it is first needed.</summary>
        void RegisterInstance<T>();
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
        /// <summary>Builds a T; a constructor parameter of one of those names gets that value.</summary>
        T Build<T>(params ConstructorParameter[] parameters);
    }

    public class ConstructorParameter(string name, object value)
    {
        public string Name { get; } = name;

        public object Value { get; } = value;
    }

    /// <summary>
    /// Keeps what plug-ins register and builds a class by resolving its widest public constructor
    /// from what is registered; an unregistered class is built the same way. A constructor that takes
    /// a value (a string, an array, a struct) that nothing registered is passed over.
    /// </summary>
    public class ServiceContainer : Plugins.IServiceRegistry, IServiceLocator, IObjectBuilder
    {
        private readonly Dictionary<Type, List<object>> instances = new Dictionary<Type, List<object>>();

        public ServiceContainer()
        {
            RegisterInstance<Plugins.IServiceRegistry>(this);
            RegisterInstance<IServiceLocator>(this);
            RegisterInstance<IObjectBuilder>(this);
            TimelineRegistry timelines = new TimelineRegistry();
            RegisterInstance(timelines);
            RegisterInstance<ITimelineTypeRegistry>(timelines);
            RegisterInstance<ISourceTypeRegistry>(timelines);
            RegisterInstance<ITimelineEntityFactory>(timelines);
            RegisterInstance<Client.Views.ITimelineFactory>(timelines);
            RegisterInstance<ITranslator>(new Translator());
        }

        public void RegisterInstance<T>(T instance) => Add(typeof(T), instance);

        public void RegisterInstance<T>() => Add(typeof(T), new Lazy<object>(() => Build(typeof(T))));

        private void Add(Type type, object instance)
        {
            if (!instances.TryGetValue(type, out List<object> list))
                instances[type] = list = new List<object>();
            list.Add(instance);
        }

        /// <summary>The types that something was registered for, in the order of their first registration.</summary>
        public IEnumerable<Type> RegisteredTypes => instances.Keys;

        public IEnumerable<T> GetAllInstances<T>() =>
            instances.TryGetValue(typeof(T), out List<object> list) ? list.Select(Resolve).Cast<T>() : Enumerable.Empty<T>();

        public T GetInstance<T>() => (T)GetInstance(typeof(T));

        public T Build<T>(params ConstructorParameter[] parameters) => (T)Build(typeof(T), parameters);

        private object GetInstance(Type type) =>
            instances.TryGetValue(type, out List<object> list) ? Resolve(list[list.Count - 1]) : Build(type);

        private static object Resolve(object registered) => registered is Lazy<object> lazy ? lazy.Value : registered;

        private object Build(Type type, ConstructorParameter[] parameters = null)
        {
            parameters ??= new ConstructorParameter[0];
            ConstructorInfo constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault(c => c.GetParameters().All(p => instances.ContainsKey(p.ParameterType) || IsService(p.ParameterType) || parameters.Any(n => n.Name == p.Name)))
                ?? throw new InvalidOperationException($"{type} has no public constructor to build it with.");
            object[] arguments = constructor.GetParameters()
                .Select(p => parameters.FirstOrDefault(n => n.Name == p.Name) is ConstructorParameter given ? given.Value : GetInstance(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }

        private static bool IsService(Type type) => (type.IsClass || type.IsInterface) && type != typeof(string) && !type.IsArray;
    }
}
