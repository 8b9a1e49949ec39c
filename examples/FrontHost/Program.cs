// iikoFront's part and no more: set the host up, check the start class's licence module, load the plug-in only if granted.
using System.Reflection;
using Plugin.App;
using Resto.Front.Api;

var host = new InMemoryFront(Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "configs")).FullName);
// PluginModule reads the host from these static properties at resolve time, so they must be set
// before the plug-in is created.
PluginContext.Operations = host;
PluginContext.Integration = host;

var moduleId = typeof(UniversalCommunicatorPlugin).GetCustomAttribute<PluginLicenseModuleIdAttribute>().ModuleId;
if (!Licensing.IsModuleLicensed(moduleId))
{
    Console.WriteLine($"Licence module {moduleId} is not granted: the plug-in is not loaded.");
    return;
}

using (new UniversalCommunicatorPlugin())
{
    Console.WriteLine("The plug-in is loaded.");
}
