// Stand-in for Caliburn.Micro (SimpleContainer): a small dependency injection container with singleton,
// per-request and instance registrations, constructor injection (greediest constructor) and property build-up.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    public class SimpleContainer
    {
        private readonly List<Entry> _entries = new List<Entry>();

        private class Entry
        {
            public Type Service;
            public string Key;
            public Func<object> Create;
        }

        public void RegisterInstance(Type service, string key, object implementation)
        {
            _entries.Add(new Entry { Service = service, Key = key, Create = () => implementation });
        }

        public void RegisterPerRequest(Type service, string key, Type implementation)
        {
            _entries.Add(new Entry { Service = service, Key = key, Create = () => BuildInstance(implementation) });
        }

        public void RegisterSingleton(Type service, string key, Type implementation)
        {
            object singleton = null;
            _entries.Add(new Entry { Service = service, Key = key, Create = () => singleton ?? (singleton = BuildInstance(implementation)) });
        }

        public SimpleContainer Singleton<TImplementation>(string key = null)
        {
            RegisterSingleton(typeof(TImplementation), key, typeof(TImplementation));
            return this;
        }

        public SimpleContainer Singleton<TService, TImplementation>(string key = null) where TImplementation : TService
        {
            RegisterSingleton(typeof(TService), key, typeof(TImplementation));
            return this;
        }

        public SimpleContainer PerRequest<TImplementation>(string key = null)
        {
            RegisterPerRequest(typeof(TImplementation), key, typeof(TImplementation));
            return this;
        }

        public SimpleContainer PerRequest<TService, TImplementation>(string key = null) where TImplementation : TService
        {
            RegisterPerRequest(typeof(TService), key, typeof(TImplementation));
            return this;
        }

        public SimpleContainer Instance<TService>(TService instance)
        {
            RegisterInstance(typeof(TService), null, instance);
            return this;
        }

        /// <summary>
        /// Returns the registered instance for the service and key; a concrete class that is not registered is constructed.
        /// </summary>
        public object GetInstance(Type service, string key)
        {
            var entry = _entries.FirstOrDefault(x => (service == null || x.Service == service) && x.Key == key)
                ?? (key == null ? _entries.FirstOrDefault(x => x.Service == service) : null);
            if (entry != null)
            {
                return entry.Create();
            }
            return service != null && service.IsClass && !service.IsAbstract ? BuildInstance(service) : null;
        }

        public IEnumerable<object> GetAllInstances(Type service)
        {
            return _entries.Where(x => x.Service == service).Select(x => x.Create()).ToList();
        }

        /// <summary>
        /// Sets every writable interface-typed property of the instance that the container can resolve.
        /// </summary>
        public void BuildUp(object instance)
        {
            foreach (var property in instance.GetType().GetProperties().Where(x => x.CanWrite && x.PropertyType.IsInterface))
            {
                var value = GetInstance(property.PropertyType, null);
                if (value != null)
                {
                    property.SetValue(instance, value);
                }
            }
        }

        private object BuildInstance(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(x => x.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(x => GetInstance(x.ParameterType, null)).ToArray());
        }
    }
}
