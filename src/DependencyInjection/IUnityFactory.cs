/*
 * Wraps Unity behind named registrations: a base and actual type pair is registered under a name,
 * can be checked with IsRegistered, then created by that name.
 */
using Unity;
using Unity.Lifetime;

namespace Talrotro.FunctionBuilder.UI.DependencyInjection
{
    public interface IUnityFactory
    {
        void Register<TBaseType, TActualType>(string name, LifetimeManager lifetimeManager = null);
        TBaseType Create<TBaseType>(string name);
        bool IsRegistered<TBaseType>(string name);
    }
}
