// Stand-in for MvvmLight's SimpleIoc (GalaSoft.MvvmLight.Ioc), written from the app's callers:
// registrations of classes (built through their public constructor, its parameters resolved from the
// container) and of keyed factories; one instance per type and key, kept; CommonServiceLocator's IServiceLocator.
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;

namespace GalaSoft.MvvmLight.Ioc
{
    public class SimpleIoc : IServiceLocator
    {
        private static readonly SimpleIoc _default = new SimpleIoc();

        private readonly object _syncLock = new object();
        private readonly Dictionary<Type, Dictionary<string, Func<object>>> _factories = new Dictionary<Type, Dictionary<string, Func<object>>>();
        private readonly Dictionary<Type, Dictionary<string, object>> _instances = new Dictionary<Type, Dictionary<string, object>>();

        public static SimpleIoc Default
        {
            get { return _default; }
        }

        public void Register<TInterface, TClass>() where TClass : class, TInterface
        {
            AddFactory(typeof(TInterface), string.Empty, () => Build(typeof(TClass)));
        }

        /// <summary>
        /// An interface type passes the class constraint and is accepted here. It fails only when
        /// resolved, because it has no constructor to build. MvvmLight's SimpleIoc throws
        /// ArgumentException at registration for an interface registered alone.
        /// </summary>
        public void Register<TClass>() where TClass : class
        {
            AddFactory(typeof(TClass), string.Empty, () => Build(typeof(TClass)));
        }

        public void Register<TClass>(Func<TClass> factory) where TClass : class
        {
            AddFactory(typeof(TClass), string.Empty, () => factory());
        }

        public void Register<TClass>(Func<TClass> factory, string key) where TClass : class
        {
            AddFactory(typeof(TClass), key, () => factory());
        }

        public object GetService(Type serviceType)
        {
            return GetInstance(serviceType, null);
        }

        public object GetInstance(Type serviceType)
        {
            return GetInstance(serviceType, null);
        }

        public object GetInstance(Type serviceType, string key)
        {
            key = key ?? string.Empty;
            Func<object> factory;

            lock (_syncLock)
            {
                Dictionary<string, object> instances;
                object instance;
                if (_instances.TryGetValue(serviceType, out instances) && instances.TryGetValue(key, out instance))
                {
                    return instance;
                }

                Dictionary<string, Func<object>> factories;
                if (!_factories.TryGetValue(serviceType, out factories)
                    || !(factories.TryGetValue(key, out factory) || factories.TryGetValue(string.Empty, out factory)))
                {
                    throw new ActivationException("Type not found in cache: " + serviceType.FullName + (key.Length > 0 ? " (key " + key + ")" : string.Empty));
                }
            }

            var created = factory();

            lock (_syncLock)
            {
                Dictionary<string, object> instances;
                if (!_instances.TryGetValue(serviceType, out instances))
                {
                    _instances[serviceType] = instances = new Dictionary<string, object>();
                }

                object existing;
                if (instances.TryGetValue(key, out existing))
                {
                    return existing;
                }

                instances[key] = created;
                return created;
            }
        }

        public IEnumerable<object> GetAllInstances(Type serviceType)
        {
            List<string> keys;
            lock (_syncLock)
            {
                Dictionary<string, Func<object>> factories;
                keys = _factories.TryGetValue(serviceType, out factories) ? factories.Keys.ToList() : new List<string>();
            }

            return keys.Select(key => GetInstance(serviceType, key)).ToList();
        }

        public TService GetInstance<TService>()
        {
            return (TService)GetInstance(typeof(TService), null);
        }

        public TService GetInstance<TService>(string key)
        {
            return (TService)GetInstance(typeof(TService), key);
        }

        public IEnumerable<TService> GetAllInstances<TService>()
        {
            return GetAllInstances(typeof(TService)).Cast<TService>().ToList();
        }

        private void AddFactory(Type serviceType, string key, Func<object> factory)
        {
            lock (_syncLock)
            {
                Dictionary<string, Func<object>> factories;
                if (!_factories.TryGetValue(serviceType, out factories))
                {
                    _factories[serviceType] = factories = new Dictionary<string, Func<object>>();
                }

                if (factories.ContainsKey(key))
                {
                    throw new InvalidOperationException("There is already a class registered for " + serviceType.FullName + (key.Length > 0 ? " with the key " + key : string.Empty));
                }

                factories[key] = factory;
            }
        }

        private object Build(Type classType)
        {
            // With several public constructors, or none, Single throws InvalidOperationException
            // at resolve time. MvvmLight's SimpleIoc picks the constructor marked
            // PreferredConstructor and otherwise throws ActivationException.
            var constructor = classType.GetConstructors().Single();
            var arguments = constructor.GetParameters().Select(parameter => GetInstance(parameter.ParameterType, null)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
