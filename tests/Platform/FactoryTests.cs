using System;
using System.Configuration;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Platform
{
    /// <summary>The platform factory: class name -> type specification -> new instance.</summary>
    public class FactoryTests
    {
        public class Widget
        {
        }

        [Fact]
        public void GeneralFactoryCreatesTheDefaultTypeAndCountsIt()
        {
            var factory = new FactoryGeneral();

            // No configuration entry for the class: the default specification given by the caller is used.
            object created = factory.CreateInstance("FactoryTests.Widget", typeof(Widget).AssemblyQualifiedName);

            Assert.IsType<Widget>(created);
            IFactoryTypeSpecification specification = factory.TypeSpecifications["FactoryTests.Widget"];
            Assert.True(specification.IsDefault);
            Assert.Equal(1, specification.NumberUses);
            Assert.Equal(1, specification.NumberCreated);
        }

        [Fact]
        public void UnknownClassWithoutDefaultIsAConfigurationError()
        {
            Assert.Throws<ConfigurationErrorsException>(() => FactoryPlatform.FactoryConfigurationFile.CreateInstance("FactoryTests.NoSuchClass"));
        }
    }
}
