// Stand-in for Ninject: a StandardKernel that binds a type to one instance and hands it out.
using System;
using System.Collections.Generic;

namespace Ninject
{
    public class StandardKernel
    {
        private readonly Dictionary<Type, object> _constants = new Dictionary<Type, object>();

        public Binding<T> Bind<T>() => new Binding<T>(value => _constants[typeof(T)] = value);

        /// <summary>
        /// An unbound type throws KeyNotFoundException in this stub. Ninject self-binds concrete
        /// classes and throws ActivationException otherwise.
        /// </summary>
        public T Get<T>() => (T)_constants[typeof(T)];
    }

    public class Binding<T>
    {
        private readonly Action<T> _toConstant;

        public Binding(Action<T> toConstant)
        {
            _toConstant = toConstant;
        }

        public void ToConstant(T value) => _toConstant(value);
    }
}
