// Stand-in for the Ninject DI container (not served here): only the calls VeltaTra makes,
// StandardKernel, NinjectModule, Bind<T>().ToMethod(..)[.InSingletonScope()] and Get<T>().
using System;
using System.Collections.Generic;
using Ninject.Activation;
using Ninject.Modules;
using Ninject.Syntax;

namespace Ninject
{
    public interface IKernel : IDisposable
    {
        IBindingToSyntax<T> Bind<T>();
        T Get<T>();
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
    }

    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, List<Binding>> _bindings = new Dictionary<Type, List<Binding>>();

        public StandardKernel(params INinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                module.OnLoad(this);
            }
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding<T>();
            lock (_bindings)
            {
                if (!_bindings.TryGetValue(typeof(T), out var list))
                {
                    _bindings[typeof(T)] = list = new List<Binding>();
                }
                list.Add(binding);
            }
            return binding;
        }

        public T Get<T>()
        {
            Binding binding;
            lock (_bindings)
            {
                if (!_bindings.TryGetValue(typeof(T), out var list) || list.Count == 0)
                {
                    // Any unbound type throws here, even a concrete class that Ninject would bind
                    // to itself and create.
                    throw new ActivationException($"No matching bindings are available for {typeof(T)}.");
                }
                if (list.Count > 1)
                {
                    throw new ActivationException($"More than one matching bindings are available for {typeof(T)}.");
                }
                binding = list[0];
            }
            return (T)binding.Resolve(new Context(this));
        }

        public void Dispose()
        {
            lock (_bindings)
            {
                // Only forgets the bindings; singletons already made are not disposed, whereas
                // disposing a Ninject kernel disposes the IDisposable instances it activated.
                _bindings.Clear();
            }
        }

        private class Context : IContext
        {
            public Context(IKernel kernel) => Kernel = kernel;
            public IKernel Kernel { get; }
        }

        private abstract class Binding
        {
            public abstract object Resolve(IContext context);
        }

        private class Binding<T> : Binding, IBindingToSyntax<T>, IBindingWhenInNamedWithOrOnSyntax<T>
        {
            private Func<IContext, T> _method;
            private bool _singleton;
            private bool _created;
            private T _instance;

            public IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method)
            {
                _method = method;
                return this;
            }

            /// <summary>
            /// Returns nothing, so no syntax can follow it, unlike Ninject, where InSingletonScope
            /// returns a syntax for names and activation hooks.
            /// </summary>
            public void InSingletonScope() => _singleton = true;

            public override object Resolve(IContext context)
            {
                if (!_singleton)
                {
                    return _method(context);
                }
                lock (this)
                {
                    if (!_created)
                    {
                        _instance = _method(context);
                        _created = true;
                    }
                    return _instance;
                }
            }
        }
    }
}

namespace Ninject.Activation
{
    public interface IContext
    {
        IKernel Kernel { get; }
    }
}

namespace Ninject.Syntax
{
    public interface IBindingToSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method);
    }

    public interface IBindingWhenInNamedWithOrOnSyntax<T>
    {
        void InSingletonScope();
    }
}

namespace Ninject.Modules
{
    public interface INinjectModule : IDisposable
    {
        void OnLoad(IKernel kernel);
    }

    public abstract class NinjectModule : INinjectModule
    {
        public IKernel Kernel { get; private set; }

        public abstract void Load();

        public void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        protected IBindingToSyntax<T> Bind<T>() => Kernel.Bind<T>();

        public void Dispose()
        {
            Kernel = null;
        }
    }
}
