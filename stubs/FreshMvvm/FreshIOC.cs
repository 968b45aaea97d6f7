// Stands in for FreshMvvm's IoC container (FreshIOC.Container / FreshTinyIOCBuiltIn.Current):
// registrations by type, instances, singletons, and constructor injection for anything else. An
// interface (or abstract type) registered with its implementation is one shared instance; a class
// registered as itself is made anew each time unless AsSingleton is asked.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FreshMvvm
{
    public static class FreshIOC
    {
        public static FreshTinyIOCBuiltIn Container => FreshTinyIOCBuiltIn.Current;
    }

    public class FreshTinyIOCBuiltIn
    {
        public static FreshTinyIOCBuiltIn Current { get; } = new FreshTinyIOCBuiltIn();

        readonly Dictionary<(Type, string), RegisterOptions> _registrations = new Dictionary<(Type, string), RegisterOptions>();

        public RegisterOptions Register<TInterface, TImplementation>()
            where TInterface : class
            where TImplementation : class, TInterface
        {
            var registration = new RegisterOptions(this, typeof(TImplementation));
            if (typeof(TInterface).IsInterface || typeof(TInterface).IsAbstract)
            {
                registration.AsSingleton();
            }

            return Add(typeof(TInterface), null, registration);
        }

        public RegisterOptions Register<T>(T instance) where T : class
        {
            return Register(instance, null);
        }

        internal RegisterOptions Register<T>(T instance, string name) where T : class
        {
            return Add(typeof(T), name, new RegisterOptions(instance));
        }

        public void Unregister<T>() where T : class
        {
            lock (_registrations)
            {
                _registrations.Remove((typeof(T), null));
            }
        }

        public T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            return Resolve(type, null);
        }

        internal object Resolve(Type type, string name)
        {
            var registration = Find(type, name);
            if (registration != null)
            {
                return registration.GetObject();
            }

            if (name != null || !CanBuild(type, new HashSet<Type>()))
            {
                // An unresolvable type throws InvalidOperationException in this stub, unlike the
                // TinyIoC container behind FreshMvvm, which throws TinyIoCResolutionException.
                throw new InvalidOperationException($"Unable to resolve {type}{(name == null ? "" : " named " + name)}");
            }

            return Build(type);
        }

        public bool TryResolve<T>(out T resolvedType) where T : class
        {
            try
            {
                resolvedType = Resolve<T>();
            }
            catch (InvalidOperationException)
            {
                resolvedType = null;
            }

            return resolvedType != null;
        }

        RegisterOptions Add(Type type, string name, RegisterOptions registration)
        {
            lock (_registrations)
            {
                _registrations[(type, name)] = registration;
            }

            return registration;
        }

        RegisterOptions Find(Type type, string name)
        {
            lock (_registrations)
            {
                return _registrations.TryGetValue((type, name), out var registration) ? registration : null;
            }
        }

        bool CanResolve(Type type, HashSet<Type> visiting)
        {
            var registration = Find(type, null);
            if (registration != null)
            {
                return true;
            }

            return CanBuild(type, visiting);
        }

        bool CanBuild(Type type, HashSet<Type> visiting)
        {
            if (!type.IsClass || type.IsAbstract || type == typeof(string) || typeof(Delegate).IsAssignableFrom(type) || !visiting.Add(type))
            {
                return false;
            }

            var canBuild = FindConstructor(type, visiting) != null;
            visiting.Remove(type);
            return canBuild;
        }

        // The constructor with the most parameters whose every parameter can be resolved (or has a default).
        ConstructorInfo FindConstructor(Type type, HashSet<Type> visiting)
        {
            return type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType, visiting)));
        }

        internal object Build(Type type)
        {
            var constructor = FindConstructor(type, new HashSet<Type> { type })
                ?? throw new InvalidOperationException($"Unable to resolve {type}: no constructor with resolvable parameters");

            var arguments = constructor.GetParameters()
                .Select(p => p.HasDefaultValue && !CanResolve(p.ParameterType, new HashSet<Type>()) ? p.DefaultValue : Resolve(p.ParameterType))
                .ToArray();

            return constructor.Invoke(arguments);
        }
    }

    public class RegisterOptions
    {
        readonly FreshTinyIOCBuiltIn _container;
        readonly object _lock = new object();
        bool _isSingleton;

        internal RegisterOptions(object instance)
        {
            Instance = instance;
        }

        internal RegisterOptions(FreshTinyIOCBuiltIn container, Type implementationType)
        {
            _container = container;
            ImplementationType = implementationType;
        }

        internal object Instance { get; private set; }

        internal Type ImplementationType { get; }

        public RegisterOptions AsSingleton()
        {
            _isSingleton = true;
            return this;
        }

        internal object GetObject()
        {
            if (ImplementationType == null)
            {
                return Instance;
            }

            if (!_isSingleton)
            {
                return _container.Build(ImplementationType);
            }

            lock (_lock)
            {
                return Instance ??= _container.Build(ImplementationType);
            }
        }
    }
}
