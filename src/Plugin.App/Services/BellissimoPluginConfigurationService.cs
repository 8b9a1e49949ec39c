/*
 * Reads BellissimoSettings from BellissimoPluginConfigurationService.json in the configs folder,
 * because the base class names the file after this type.
 */
using Plugin.App.Models;
using Resto.Front.Api;

namespace Plugin.App.Services
{
    public class BellissimoPluginConfigurationService : PluginConfigurationService<BellissimoSettings>
    {
        public BellissimoPluginConfigurationService(IPluginIntegrationService integrationService)
            : base(integrationService)
        {
        }
    }
}
