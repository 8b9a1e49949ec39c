using System;
using System.IO;
using System.Reactive.Linq;
using Plugin.App.Extensions;
using Resto.Front.Api;

namespace Plugin.App.Services
{
    /// <summary>Settings read from a JSON file in the configs folder, named after the service; a missing file gives the defaults.</summary>
    public abstract class PluginConfigurationService<TSettings> : IDisposable where TSettings : class, new()
    {
        protected PluginConfigurationService(IPluginIntegrationService integrationService)
        {
            var directory = integrationService.GetConfigsDirectoryPath();
            // For example, BellissimoPluginConfigurationService gives
            // BellissimoPluginConfigurationService.json.
            _file = Path.Combine(directory, GetType().Name + ".json");
            // The filter is the file's name only, so other files in the folder raise no events.
            _watcher = new FileSystemWatcher(directory, Path.GetFileName(_file)) { EnableRaisingEvents = true };
            // Each event reads the file anew; one save can raise several events, and a read during
            // a write may push null.
            Changed = Observable.FromEventPattern<FileSystemEventArgs>(_watcher, nameof(_watcher.Changed))
                .Merge(Observable.FromEventPattern<FileSystemEventArgs>(_watcher, nameof(_watcher.Created)))
                .Select(_ => Current);
        }

        /// <summary>The settings in the file now; null while the file can't be read.</summary>
        public TSettings Current
        {
            get
            {
                try
                {
                    // An empty file deserializes to null too, not to the defaults.
                    return File.Exists(_file) ? File.ReadAllText(_file).JsonToObject<TSettings>() : new TSettings();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>Pushes the settings each time their file is changed.</summary>
        public IObservable<TSettings> Changed { get; }

        public void Dispose() => _watcher.Dispose();

        private readonly string _file;
        private readonly FileSystemWatcher _watcher;
    }
}
