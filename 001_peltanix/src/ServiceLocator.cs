/*
 * Process-wide registry mapping a contract type to one lazily built instance; Add must run before
 * Resolve for a type, or Resolve returns null.
 */
using System;
using System.Collections.Generic;

namespace peltanix
{
    public sealed class ServiceLocator
    {
        private static readonly Lazy<ServiceLocator> instance = new Lazy<ServiceLocator> (() => new ServiceLocator ());

        private readonly Dictionary<Type, Lazy<object>> services = new Dictionary<Type, Lazy<object>>();

        public static ServiceLocator Instance
        {
            get { return instance.Value; }
        }

        public void Add<TContract, TService>() where TService : new()
        {
            // Registering the same contract again replaces the entry; TService is built on the
            // first Resolve and that instance is reused afterwards.
            services[typeof (TContract)] = new Lazy<object> (() => new TService ());
        }

        public T Resolve<T>() where T : class
        {
            Lazy<object> service;
            if (services.TryGetValue (typeof (T), out service))
                return (T)service.Value;

            return null;
        }
    }
}
