/*
 * Holds the address that PluginModule hands to the menu client.
 */
namespace Plugin.App.Models
{
    public class BellissimoSettings
    {
        public string MenuAddress { get; set; }
    }
}
