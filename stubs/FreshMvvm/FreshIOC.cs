// Replaces FreshMvvm's FreshIOC container: named and unnamed instance registrations, and
// unregistered concrete types built through their parameterless constructor.
using System;
using System.Collections.Generic;

namespace FreshMvvm
{
    public class FreshIOC
    {
        public static FreshIOC Container { get; } = new FreshIOC();

        private readonly Dictionary<(Type, string), object> _instances = new Dictionary<(Type, string), object>();

        public void Register<T>(T instance, string name = null) where T : class
        {
            lock (_instances)
            {
                _instances[(typeof(T), name)] = instance;
            }
        }

        public T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public T Resolve<T>(string name) where T : class
        {
            lock (_instances)
            {
                if (_instances.TryGetValue((typeof(T), name), out var instance))
                {
                    return (T)instance;
                }
            }
            throw new InvalidOperationException($"Nothing registered as {typeof(T).FullName} named \"{name}\"");
        }

        public object Resolve(Type type)
        {
            lock (_instances)
            {
                if (_instances.TryGetValue((type, null), out var instance))
                {
                    return instance;
                }
            }
            // Only parameterless constructors are used; FreshMvvm's TinyIoC-based container also
            // builds unregistered types whose constructor arguments it can resolve.
            if (type.IsAbstract || type.IsInterface || type.GetConstructor(Type.EmptyTypes) == null)
            {
                throw new InvalidOperationException($"Cannot build {type.FullName}: not registered and no parameterless constructor");
            }
            return Activator.CreateInstance(type);
        }
    }
}
