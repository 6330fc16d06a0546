// Stand-in for Caliburn.Micro (SimpleContainer): a small dependency injection container with singleton,
// per-request and instance registrations, and constructor injection (greediest constructor).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    public class SimpleContainer
    {
        private readonly List<(Type Service, Func<object> Create)> _entries = new List<(Type Service, Func<object> Create)>();

        public SimpleContainer Instance<TService>(TService instance)
        {
            return Register(typeof(TService), () => instance);
        }

        public SimpleContainer Singleton<TImplementation>()
        {
            return Singleton<TImplementation, TImplementation>();
        }

        public SimpleContainer Singleton<TService, TImplementation>() where TImplementation : TService
        {
            object singleton = null;
            return Register(typeof(TService), () => singleton ?? (singleton = BuildInstance(typeof(TImplementation))));
        }

        public SimpleContainer PerRequest<TImplementation>()
        {
            return Register(typeof(TImplementation), () => BuildInstance(typeof(TImplementation)));
        }

        /// <summary>
        /// Returns the registered instance for the service (nothing is registered under a key), or null.
        /// </summary>
        public object GetInstance(Type service, string key)
        {
            return _entries.FirstOrDefault(x => x.Service == service).Create?.Invoke();
        }


        private SimpleContainer Register(Type service, Func<object> create)
        {
            _entries.Add((service, create));
            return this;
        }

        private object BuildInstance(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(x => x.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(x => GetInstance(x.ParameterType, null)).ToArray());
        }
    }
}
