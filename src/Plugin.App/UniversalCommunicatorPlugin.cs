/*
 * Entry class of the plug-in: it builds the container from PluginModule, starts the catalogue, and
 * resolves the fiscal service at once so that its singleton exists from load on. Dispose stops the
 * catalogue and then disposes the container.
 */
using Autofac;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Resto.Front.Api;

namespace Plugin.App
{
    /// <summary>The start class that iikoFront creates once the licence module is granted.</summary>
    [PluginLicenseModuleId(GeneralConstantsService.PluginLicense)]
    public sealed class UniversalCommunicatorPlugin : IFrontPlugin
    {
        public UniversalCommunicatorPlugin()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<PluginModule>();
            _container = builder.Build();

            _container.Resolve<INomenclatureService>().Start();
            _container.Resolve<IFiscalizationService>();
        }

        public void Dispose()
        {
            // Stop has to come before the container is disposed, because resolving from a disposed
            // Autofac container throws.
            _container.Resolve<INomenclatureService>().Stop();
            _container.Dispose();
        }

        private readonly IContainer _container;
    }
}
