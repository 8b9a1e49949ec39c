/*
 * Autofac module that wires the plug-in: the host's services taken from PluginContext, a file
 * logger under the configs folder, the constants, a PIN sign-in, a cache, the two settings files,
 * and the clients and services built on them. Each client's address is read from its settings file
 * when the client is resolved, so a client resolved after a settings change gets the new address.
 * Singletons live as long as the container; OrderConverter and both clients are built anew on each
 * resolve.
 */
using System.IO;
using Autofac;
using Clients.Bellissimo;
using Clients.Bellissimo.Interfaces;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Serilog;
using UniversalCommunicatorClientLibrary;

namespace Plugin.App
{
    /// <summary>Everything that the services resolve; the start class builds its container from it.</summary>
    public class PluginModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Not a singleton: the host object is fetched from PluginContext on each resolve, so
            // PluginContext must be set before the container resolves anything that depends on it.
            builder.Register(_ => PluginContext.Operations).As<IOperationService>();
            builder.Register(_ => PluginContext.Integration).As<IPluginIntegrationService>();
            // Built once, on the first resolve of ILogger; the log file goes in a logs folder
            // under the host's configs directory and is named after the project.
            builder.Register(c => new LoggerConfiguration()
                    .WriteTo.File(Path.Combine(c.Resolve<IPluginIntegrationService>().GetConfigsDirectoryPath(),
                        "logs", GeneralConstantsService.ProjectName + ".log"))
                    .CreateLogger())
                .As<ILogger>().SingleInstance();
            builder.RegisterType<GeneralConstantsService>().As<IGeneralConstantsService>().SingleInstance();
            // Signs in once, on first resolve, with the PIN from the constants, and keeps the
            // credentials for the container's life; with no As clause this is registered as
            // ICredentials, the type AuthenticateByPin returns.
            builder.Register(c => c.Resolve<IOperationService>()
                    .AuthenticateByPin(c.Resolve<IGeneralConstantsService>().IikoUserPin))
                .SingleInstance();
            // A cache of the plug-in's own, which keeps the nomenclature until its next reload, not LazyCache's default 20 minutes.
            builder.Register(_ => new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())))
                    { DefaultCachePolicy = new CacheDefaults { DefaultCacheDurationSeconds = int.MaxValue } })
                .As<IAppCache>().SingleInstance();
            // The settings services are singletons, so each settings file has one
            // FileSystemWatcher, which is disposed with the container.
            builder.RegisterType<UniversalCommunicatorPluginConfigurationService>().SingleInstance();
            builder.RegisterType<BellissimoPluginConfigurationService>().SingleInstance();
            // Not a singleton: each resolve reads the settings file anew, so a changed Address
            // takes effect from the next resolve. An unreadable file makes Current null, and then
            // this resolve fails.
            builder.Register(c => new UniversalCommunicatorClient(
                    c.Resolve<UniversalCommunicatorPluginConfigurationService>().Current.Address))
                .As<IUniversalCommunicatorClient>();
            // Same per-resolve pattern for the menu client; NomenclatureTests expects the next
            // update after a settings change to read the new menu address.
            builder.Register(c => new MenuItemsClient(
                    c.Resolve<BellissimoPluginConfigurationService>().Current.MenuAddress))
                .As<IMenuItemsClient>();
            // A new converter on each resolve; it takes its services from the lifetime scope in
            // its constructor.
            builder.RegisterType<OrderConverter>().As<IOrderConverter>();
            // One instance each per container, so every consumer shares the same service and
            // whatever state it keeps.
            builder.RegisterType<FiscalizationService>().As<IFiscalizationService>().SingleInstance();
            builder.RegisterType<NomenclatureService>().As<INomenclatureService>().SingleInstance();
        }
    }
}
