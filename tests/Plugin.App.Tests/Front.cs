using Autofac;
using Clients.Bellissimo.Models;
using Newtonsoft.Json;
using Plugin.App.Extensions;
using Plugin.App.Models;
using Plugin.App.Services;
using Resto.Front.Api;

// The plug-in reads the host from the static PluginContext: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.App.Tests
{
    /// <summary>The in-memory iikoFront with a configs folder of its own and a Bellissimo menu, and the container built from the plug-in's module.</summary>
    public sealed class Front : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        public Front(params ProductDto[] menu)
        {
            // A temp folder per Front keeps settings, menu and nomenclature files of different
            // tests apart.
            Host = new InMemoryFront(Directory.CreateTempSubdirectory().FullName);
            PluginContext.Operations = Host;
            PluginContext.Integration = Host;
            // The menu and the BellissimoSettings file pointing to it exist before any resolve, so
            // the first menu client finds them.
            SetMenu("menu.json", menu);
        }

        public InMemoryFront Host { get; }

        public string PathOf(string file) => Path.Combine(Host.GetConfigsDirectoryPath(), file);

        public void SetMenu(string file, params ProductDto[] menu)
        {
            File.WriteAllText(PathOf(file), menu.StringToJson(Formatting.None));
            Write(nameof(BellissimoPluginConfigurationService) + ".json", new BellissimoSettings { MenuAddress = PathOf(file) });
        }

        public void Write(string file, object value) => File.WriteAllText(PathOf(file), value.StringToJson(Formatting.None));

        public T Resolve<T>()
        {
            // Built lazily, so a test can write settings after new Front() and before the first
            // Resolve.
            if (_container == null)
            {
                var builder = new ContainerBuilder();
                builder.RegisterModule<PluginModule>();
                _container = builder.Build();
            }

            return _container.Resolve<T>();
        }

        /// <summary>
        /// Disposing the container also disposes the settings watchers and the singletons it
        /// created.
        /// </summary>
        public void Dispose() => _container?.Dispose();

        private IContainer _container;
    }
}
