/*
 * Keeps a product catalog in the app cache. At start it loads the catalog from a file in the
 * configs directory if that file is under 12 hours old. Otherwise it fetches the catalog from the
 * menu-items client in the background and writes it back to the file. Start also subscribes an
 * hourly check that fetches again once the last update is more than 12 hours old, and Stop removes
 * the cached catalog and ends the subscriptions. Lookups return null until a catalog is cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Autofac;
using Clients.Bellissimo.Interfaces;
using Clients.Bellissimo.Models;
using LazyCache;
using Newtonsoft.Json;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Polly;
using ReactiveUI;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.Services
{
    public class NomenclatureService : INomenclatureService
    {
        /// <summary>
        /// The same name, Nomenclature.dat, serves as the cache key and as the file name inside the
        /// configs directory.
        /// </summary>
        public NomenclatureService(ILifetimeScope lifetimeScope)
        {
            _logger = lifetimeScope.Resolve<ILogger>();
            _cache = lifetimeScope.Resolve<IAppCache>();
            _menuItemsClient = lifetimeScope.Resolve<IMenuItemsClient>();
            // When the configuration changes, a new menu-items client is resolved after a
            // one-second throttle, so later fetches use it.
            lifetimeScope
                .Resolve<BellissimoPluginConfigurationService>()
                .Changed
                .Throttle(TimeSpan.FromSeconds(1))
                .WhereNotNull()
                .Subscribe(_ => _menuItemsClient = lifetimeScope.Resolve<IMenuItemsClient>())
                .DisposeWith(_disposable);
            _fileNomenclature = Path.Combine(lifetimeScope.Resolve<IPluginIntegrationService>().GetConfigsDirectoryPath(), _nomenclatureKey);
        }

        #region public methods

        /// <summary>
        /// Returns null both when no catalog is cached and when the id is not in it.
        /// </summary>
        public ProductDto GetProduct(Guid productId)
        {
            var productNomenclature = _cache.Get<NomenclatureData>(_nomenclatureKey);
            if (productNomenclature == null)
            {
                return null;
            }

            return productNomenclature.Data.FirstOrDefault(entity => entity.Id == productId);
        }
        
        /// <summary>
        /// Returns null only when no catalog is cached. Otherwise it returns a list, which is empty
        /// if no id matches.
        /// </summary>
        public List<ProductDto> GetProduct(List<Guid> productIds)
        {
            var productNomenclature = _cache.Get<NomenclatureData>(_nomenclatureKey);
            if (productNomenclature == null)
            {
                return null;
            }

            return productNomenclature.Data.Where(entity => productIds.Contains(entity.Id)).ToList();
        }

        /// <summary>
        /// Picks one product at random among those with a non-blank PackageCode, and returns null
        /// when there are none.
        /// </summary>
        public ProductDto GetProductTest()
        {
            Random rnd = new Random();
            var productNomenclature = _cache.Get<NomenclatureData>(_nomenclatureKey);
            var products = productNomenclature?.Data.Where(q => !string.IsNullOrWhiteSpace(q.PackageCode)).ToArray();
            if (products == null || products.Length == 0)
            {
                return null;
            }

            return products[rnd.Next(products.Length)];
        }

        /// <summary>
        /// The work runs in a fire-and-forget task, so this method returns before the fetch
        /// finishes. Its return value does not report the outcome. Success shows only through the
        /// cache entry and _lastUpdateNomenclature.
        /// </summary>
        public bool UpdateNomenclature()
        {
            try
            {
                _ = Task.Run(() =>
                {
                    //Retry forever
                    var retryPolicy = Policy.Handle<Exception>()
                        .WaitAndRetryForever(
                            _ => TimeSpan.FromMinutes(1),
                            (exception, _) =>
                            {
                                // Every failure is logged, and after a one-minute wait the whole
                                // fetch-and-write step runs again. So a file write error also
                                // causes a refetch.
                                _logger?.Information(exception,
                                    "[{Service}] Get or write nomenclature data is failded: {ExMessage}",
                                    nameof(NomenclatureService),
                                    exception.Message);
                            });

                    var nomenclature = retryPolicy.Execute(() =>
                    {
                        var data = new NomenclatureData
                        {
                            UpdateAt = DateTimeOffset.Now,
                            Data = _menuItemsClient.GetMenuItems().ToList()
                        };

                        // FileMode.Create truncates any existing file before the new catalog is
                        // written.
                        using (var fileStream = new FileStream(_fileNomenclature, FileMode.Create))
                        using (TextWriter writer = new StreamWriter(fileStream))
                        {
                            writer.WriteLine(data.StringToJson(Formatting.Indented));

                            writer.Close();
                            fileStream.Close();
                            // The timestamp is set only after the file is written, so the hourly
                            // check sees the new time only for a catalog that was saved.
                            _lastUpdateNomenclature = data.UpdateAt;
                            return data;
                        }
                    });

                    if (nomenclature != null)
                    {
                        // The new catalog goes under the same key that the lookup methods read.
                        _cache.Add(_nomenclatureKey, nomenclature);
                    }

                    return true;
                });
            }
            catch (Exception e)
            {
                _logger.Information(e,
                    "[{Service}] Method {Method} end working with exception: {ExMessage}",
                    nameof(NomenclatureService),
                    nameof(UpdateNomenclature),
                    e.Message);
            }

            return false;
        }

        public void Start()
        {
            try
            {
                if (File.Exists(_fileNomenclature))
                {
                    using (var fileStream = new FileStream(_fileNomenclature, FileMode.Open))
                    using (TextReader reader = new StreamReader(fileStream))
                    {
                        NomenclatureData n = null;
                        try
                        {
                            n = JsonConvert.DeserializeObject<NomenclatureData>(reader.ReadToEnd());
                        }
                        catch (JsonException e)
                        {
                            _logger.Information(e, "[{Service}] Nomenclature file is unreadable: {ExMessage}",
                                nameof(NomenclatureService), e.Message);
                        }

                        // A missing, unreadable or stale file triggers a refetch. For example, a
                        // file stamped 10 hours ago is cached as it is, while one stamped 13 hours
                        // ago is fetched again.
                        if (n == null || n.UpdateAt.AddHours(12) < DateTimeOffset.Now)
                        {
                            // The handle is released before the update starts, because the
                            // background write recreates this same file.
                            reader.Close();
                            fileStream.Close();
                            UpdateNomenclature();
                        }
                        else
                        {
                            _cache.Add(_nomenclatureKey, n);
                            _lastUpdateNomenclature = n.UpdateAt;
                        }
                    }
                }
                else
                {
                    UpdateNomenclature();
                }

                // Observable.Interval first fires one hour after Start, so the first periodic
                // check runs an hour in.
                _interval.Subscribe(_ =>
                {
                    _logger?.Information("[{Service}] Run update nomenclature, last update {UpdateAt}",
                        nameof(NomenclatureService), _lastUpdateNomenclature);
                    // Before any load _lastUpdateNomenclature holds its default minimum value, so
                    // this check always triggers a fetch in that state.
                    if (_lastUpdateNomenclature.AddHours(12) < DateTimeOffset.Now)
                    {
                        UpdateNomenclature();
                    }
                }).DisposeWith(_disposable);

                _logger.Information("[{Service}] Start worker updater nomenclature", nameof(NomenclatureService));
            }
            catch (Exception e)
            {
                _logger.Information(e, "[{Service}] Start worker is failed: {ExMessage}", nameof(NomenclatureService),
                    e.Message);
            }
        }

        /// <summary>
        /// Drops the cached catalog, so lookups return null afterwards, and ends the hourly and
        /// configuration subscriptions.
        /// </summary>
        public void Stop()
        {
            _cache.Remove(_nomenclatureKey);
            _disposable?.Dispose();
            _logger.Information("[{Service}] Stop worker updater nomenclature", nameof(NomenclatureService));
        }

        #endregion

        #region private fields     
        
        private readonly string _fileNomenclature;
        private readonly string _nomenclatureKey = "Nomenclature.dat";
        private readonly ILogger _logger;
        private readonly IAppCache _cache;
        private readonly IObservable<long> _interval = Observable.Interval(TimeSpan.FromHours(1));
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        private IMenuItemsClient _menuItemsClient;

        private DateTimeOffset _lastUpdateNomenclature;

        #endregion
    }
}
