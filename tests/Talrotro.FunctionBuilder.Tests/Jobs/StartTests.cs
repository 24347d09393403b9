/*
 * Registers everything the start registers in a new container and resolves each registration that
 * has a mapped type. The exceptions are the container itself and three types that need WPF or a
 * host under Mono. Each one must come back as null or as an instance of its mapped type.
 */
using System;
using System.Linq;
using Talrotro.FunctionBuilder.UI.DependencyInjection;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Unity;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Jobs
{
    public class StartTests
    {
        [Fact]
        public void EveryRegistrationTheStartMakesResolvesToItsClass()
        {
            IUnityContainer container = new UnityContainer();
            FunctionBuilderStart.Register(container, null);

            // Under Mono these need WPF types (the view model, the hint's inlines) or a host object.
            var needWpfOrHost = new[] { typeof(FunctionBuilderViewModel), typeof(IHintViewModel), typeof(AutocompleteFunctionListViewModel) };
            var registrations = container.Registrations
                .Where(r => r.RegisteredType != typeof(IUnityContainer) && r.MappedToType != null && !needWpfOrHost.Contains(r.RegisteredType))
                .ToList();
            // The lower bound keeps an over-wide filter or an empty registration from passing the
            // loop with nothing checked.
            Assert.True(registrations.Count > 80);
            foreach (var registration in registrations)
            {
                var resolved = container.Resolve(registration.RegisteredType, registration.Name);
                // The registration's name is passed too, so named registrations of the same type
                // are each resolved.
                Assert.True(resolved == null || registration.MappedToType.IsInstanceOfType(resolved), registration.RegisteredType + " " + registration.Name);
            }
            // The interface and the class resolve to the same instance, so model metadata is
            // shared through either one.
            Assert.Same(container.Resolve<IModelMetadataHelper>(), container.Resolve<ModelMetadataHelper>());
        }
    }
}
