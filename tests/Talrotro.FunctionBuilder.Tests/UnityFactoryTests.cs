/*
 * Tests UnityFactory, resolved from a bare container, on a small interface hierarchy. A
 * registration is keyed by base type and name, so a Circle registered under IRound is neither
 * found nor created as an IShape. A second registration of the same base type and name keeps the
 * first. A type that does not implement the base type is refused with InvalidOperationException,
 * and nothing is registered for it.
 */
using System;
using Talrotro.FunctionBuilder.UI.DependencyInjection;
using Unity;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests
{
    public class UnityFactoryTests
    {
        private interface IShape { }
        private interface IRound : IShape { }
        private class Square : IShape { }
        private class Circle : IRound { }

        private static UnityFactory NewFactory()
        {
            return new UnityContainer().Resolve<UnityFactory>();
        }

        [Fact]
        public void RegistrationIsFoundOnlyUnderItsBaseTypeAndName()
        {
            var factory = NewFactory();
            factory.Register<IShape, Square>("Square");
            factory.Register<IRound, Circle>("Circle");

            Assert.IsType<Square>(factory.Create<IShape>("Square"));
            Assert.IsType<Circle>(factory.Create<IRound>("Circle"));
            Assert.True(factory.IsRegistered<IShape>("Square"));
            Assert.False(factory.IsRegistered<IShape>("Circle"));
            // Asking for a base type and name that have no registration throws
            // InvalidOperationException rather than returning null.
            Assert.Throws<InvalidOperationException>(() => factory.Create<IShape>("Circle"));
        }

        [Fact]
        public void SecondRegistrationOfTheSamePairIsIgnored()
        {
            var factory = NewFactory();
            factory.Register<IShape, Square>("Shape");
            factory.Register<IShape, Circle>("Shape");

            Assert.IsType<Square>(factory.Create<IShape>("Shape"));
        }

        [Fact]
        public void TypeThatDoesNotImplementTheBaseIsRefused()
        {
            var factory = NewFactory();

            Assert.Throws<InvalidOperationException>(() => factory.Register<IRound, Square>("Square"));
            Assert.False(factory.IsRegistered<IRound>("Square"));
        }
    }
}
