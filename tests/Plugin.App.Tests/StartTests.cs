/*
 * Checks that creating the plugin, with a Front built from one product, leads to Nomenclature.dat
 * under that Front's path holding the product's id.
 */
using Clients.Bellissimo.Models;
using Xunit;

namespace Plugin.App.Tests
{
    public class StartTests
    {
        [Fact]
        public void CreatingThePlugin_WritesTheDownloadedNomenclature()
        {
            var product = new ProductDto { Id = Guid.NewGuid(), PackageCode = "04870001" };
            using var front = new Front(product);
            var file = front.PathOf("Nomenclature.dat");

            using (new UniversalCommunicatorPlugin())
            {
                // Polls until the file exists and holds the id, failing after Front.Timeout; the
                // plugin stays alive for the whole wait.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(file) && File.ReadAllText(file).Contains(product.Id.ToString()), Front.Timeout));
            }
        }
    }
}
