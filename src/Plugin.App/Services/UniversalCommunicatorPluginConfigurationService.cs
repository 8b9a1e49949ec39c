/*
 * Binds the base settings reader to UniversalCommunicatorSettings; the file it reads is
 * UniversalCommunicatorPluginConfigurationService.json in the configs folder, named after this
 * class.
 */
using Plugin.App.Models;
using Resto.Front.Api;

namespace Plugin.App.Services
{
    public class UniversalCommunicatorPluginConfigurationService
        : PluginConfigurationService<UniversalCommunicatorSettings>
    {
        public UniversalCommunicatorPluginConfigurationService(IPluginIntegrationService integrationService)
            : base(integrationService)
        {
        }
    }
}
