/*
 * Checks that built-in resources load through their getters, and that reading a missing
 * face-regions resource throws ArgumentNullException.
 */
using System;
using EntitiesResources;
using Xunit;

namespace Studio.Tests.Parts
{
    public class EntitiesResourcesTests
    {
        [Fact]
        public void A_built_in_resource_loads_by_its_getter_and_a_missing_one_fails()
        {
            Assert.NotNull(NewtonResource.GetResourceBytes(NewtonResource.Newton.World));
            Assert.NotNull(MLFileLoader.GetFileContent());
            // The resource name given does not exist, so the read throws.
            Assert.Throws<ArgumentNullException>(() => FaceRegionsResource.ReadFaceRegionsResource("Resources.missing.txt"));
        }
    }
}
