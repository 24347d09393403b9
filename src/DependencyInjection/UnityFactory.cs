using System;
using System.Collections.Generic;
using Unity;
using Unity.Lifetime;

namespace Talrotro.FunctionBuilder.UI.DependencyInjection
{
    /// <summary>
    /// A factory built to return objects created through the Unity container based on registered types
    /// and registered type names. An instance of a registered type will be created for each type name,
    /// mapping the type to a name allows you to register implementations of interfaces and return different
    /// instances of a registered type using the type name. i.e.
    /// 
    ///     - Text Name
    ///         - INumberInterface IndispensibleMath
    ///     - Number Name
    ///         - INumberInterface BasicMath
    /// 
    /// In the case above, we register an implementation of INumberInterface, mapped to a name. The factory will
    /// resolve the registration to create the correct implementation of INumberInterface based on the name passed
    /// to the create call.
    /// 
    ///     - IUnityFactory.Create<INumberInterface>("IndispensibleMath"); // returns IndispensibleMath
    ///     - IUnityFactory.Create<INumberInterface>("BasicMath"); // returns BasicMath
    ///     
    /// Created objects will be returned through the Unity container.
    /// </summary>
    public class UnityFactory : IUnityFactory
    {
        #region Private Fields

        /// <summary>
        /// Keys pair the requested base type with the name, so the same name can map to different
        /// implementations for different base types.
        /// </summary>
        private readonly Dictionary<Tuple<Type, string>, Type> _registrations = new Dictionary<Tuple<Type, String>, Type>();

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the unity container where objects are being created.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Registers an implementation of a base type, mapped to a name. This map
        /// allows us to return different instances of a registered base type based on 
        /// the name of the registration.
        /// </summary>
        /// <param name="name">The name for the registration of the type.</param>
        /// <param name="lifetimeManager">Determines the lifetime of any objects created, defaults to transient.</param>
        /// <typeparam name="TBaseType">The base type to register the implementation against i.e. IFace.</typeparam>
        /// <typeparam name="TActualType">The actual implementation to return when IFace is requested with a name. i.e. ImplementsIFace.</typeparam>
        public void Register<TBaseType, TActualType>(string name, LifetimeManager lifetimeManager = null)
        {
            // Rejects mismatched pairs when they are registered, instead of failing later at the
            // cast in Create.
            if (!typeof (TBaseType).IsAssignableFrom(typeof (TActualType)))
            {
                throw new InvalidOperationException(string.Format("Type {0} is not assignable from type {1}.", typeof (TBaseType), typeof(TActualType)));
            }

            var key = new Tuple<Type, string>(typeof(TBaseType), name);

            // Only the first registration for a key counts. A later call with the same base type
            // and name is ignored, including its lifetime manager.
            if (!_registrations.ContainsKey(key))
            {                
                _registrations.Add(key, typeof(TActualType));

                // Register any transient objects we need to return our dependencies
                if (lifetimeManager != null)
                {
                    // The concrete type is registered in the container without a name. If several
                    // names map to the same implementation, they all share this one lifetime
                    // setting.
                    Container.RegisterType(typeof (TActualType), (ITypeLifetimeManager)lifetimeManager);
                }
                else
                {
                    Container.RegisterType(typeof(TActualType));
                }
            }
        }

        /// <summary>
        /// Creates an instance of a type that has been registered against a name.
        /// </summary>
        /// <param name="name">The name of the registered type to create an instance of.</param>
        /// <typeparam name="TBaseType">The base type registered.</typeparam>
        /// <returns>An instance of the actual type that was registered against a name.</returns>
        public TBaseType Create<TBaseType>(string name)
        {
            // The key must match the generic base type used at registration exactly. Registering
            // against an interface and asking for a derived interface will not find it.
            var key = new Tuple<Type, string>(typeof(TBaseType), name);

            Type actualType;
            if (_registrations.TryGetValue(key, out actualType))
            {
                return (TBaseType)Container.Resolve(actualType);
            }
            else
            {
                // An unknown base type and name pair throws rather than returning a default value.
                throw new InvalidOperationException(string.Format("Type {0} name {1} is not registered.", typeof(TBaseType), name));
            }
        }

        /// <summary>
        /// Determines if a type has been registered against a name.
        /// </summary>
        /// <param name="name">The name of the registered type.</param>
        /// <typeparam name="TBaseType">The base type registered with a name.</typeparam>
        /// <returns>True if the registration exists, false otherwise.</returns>
        public bool IsRegistered<TBaseType>(string name)
        {
            var key = new Tuple<Type, string>(typeof(TBaseType), name);
            return _registrations.ContainsKey( key );
        }

        #endregion
    }
}
