/*
 * Tests of the catalogue service against a menu file and its saved copy, Nomenclature.dat, in each
 * Front's configs folder. They cover loading with no saved copy, using a fresh copy and fetching
 * again when it is stale, fetching again when the copy is empty or corrupt, GetProductTest, and
 * picking up a changed menu address.
 */
using Clients.Bellissimo.Models;
using Newtonsoft.Json;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Xunit;

namespace Plugin.App.Tests
{
    public class NomenclatureTests
    {
        private readonly ProductDto _coded = new ProductDto { Id = Guid.NewGuid(), PackageCode = "04870001" };
        private readonly ProductDto _uncoded = new ProductDto { Id = Guid.NewGuid() };

        /// <summary>
        /// Resolves and starts the service. With loaded false the wait is skipped, and the
        /// assertion holds trivially.
        /// </summary>
        private static INomenclatureService Started(Front front, bool loaded = true)
        {
            var nomenclature = front.Resolve<INomenclatureService>();
            nomenclature.Start();
            // GetProduct(List) answers null until the nomenclature is in the cache.
            Assert.True(!loaded || SpinWait.SpinUntil(() => nomenclature.GetProduct(new List<Guid>())?.Count == 0, Front.Timeout));
            return nomenclature;
        }

        [Fact]
        public void WithoutFile_DownloadsWritesAndAnswersLookUps()
        {
            using var front = new Front(_coded, _uncoded);
            var nomenclature = Started(front);

            Assert.Equal(_coded.PackageCode, nomenclature.GetProduct(_coded.Id).PackageCode);
            // A batch lookup returns only the ids it knows: of the uncoded id and a random one,
            // only the first comes back.
            Assert.Equal(new[] { _uncoded.Id }, nomenclature.GetProduct(new List<Guid> { _uncoded.Id, Guid.NewGuid() }).Select(p => p.Id));
            // The downloaded catalogue is expected to be saved to Nomenclature.dat in the configs
            // folder.
            Assert.Contains(_coded.Id.ToString(), File.ReadAllText(front.PathOf("Nomenclature.dat")));
        }

        [Fact]
        public void FreshFileIsUsed_StaleFileIsDownloadedAgain()
        {
            // Ages of 11 and 13 hours sit on either side of a 12-hour bound. At 11, the saved copy
            // (holding only the uncoded product) is used, and the menu's coded product doesn't
            // appear within 1 second. At 13, the copy isn't used, and the coded product is
            // expected within 20 seconds.
            foreach (var age in new[] { 11, 13 })
            {
                using var front = new Front(_coded);
                front.Write("Nomenclature.dat", new NomenclatureData { UpdateAt = DateTimeOffset.Now.AddHours(-age), Data = new List<ProductDto> { _uncoded } });
                var nomenclature = Started(front, loaded: false);

                Assert.Equal(age < 12, nomenclature.GetProduct(_uncoded.Id) != null);
                Assert.Equal(age > 12, SpinWait.SpinUntil(() => nomenclature.GetProduct(_coded.Id) != null, TimeSpan.FromSeconds(age < 12 ? 1 : 20)));
            }
        }

        [Fact]
        public void EmptyOrCorruptFile_IsDownloadedAgain()
        {
            // Both an empty file and unparseable JSON are expected to lead to a fresh download, so
            // the coded product is found after the load wait.
            foreach (var content in new[] { "", "{ not json" })
            {
                using var front = new Front(_coded);
                File.WriteAllText(front.PathOf("Nomenclature.dat"), content);
                Assert.Equal(_coded.PackageCode, Started(front).GetProduct(_coded.Id).PackageCode);
            }
        }

        [Fact]
        public void GetProductTest_AnswersOnlyAProductWithPackageCode()
        {
            using (var front = new Front(_coded, _uncoded))
            {
                var nomenclature = Started(front);
                // Twenty calls all give the coded product, even though the menu also holds an
                // uncoded one; a menu with no coded product gives null.
                Assert.All(Enumerable.Range(0, 20), _ => Assert.Equal(_coded.Id, nomenclature.GetProductTest().Id));
            }

            using (var front = new Front(_uncoded))
            {
                Assert.Null(Started(front).GetProductTest());
            }
        }

        [Fact]
        public void ChangedSettings_NextUpdateReadsTheNewAddress()
        {
            using var front = new Front(_uncoded);
            var nomenclature = Started(front);

            // Points the Bellissimo settings at a new menu file that holds only the coded product,
            // then waits three seconds before forcing an update.
            front.SetMenu("other-menu.json", _coded);
            Thread.Sleep(3000);
            nomenclature.UpdateNomenclature();

            // The coded product can only come from the new file, so finding it shows that the
            // update read the new address.
            Assert.True(SpinWait.SpinUntil(() => nomenclature.GetProduct(_coded.Id) != null, Front.Timeout));
        }
    }
}
