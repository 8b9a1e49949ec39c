// Stand-in for Plugin.Sdk, the maker's shared plug-in SDK (not served): the constants' interface and the
// two-argument cashier messages, which the host shows without a source.
using System;
using Resto.Front.Api;

namespace Plugin.Sdk.Interfaces
{
    public interface IGeneralConstantsService
    {
        int PluginLicenseModuleId { get; }
        string IikoUserPin { get; }
        string ReleaseVersion { get; }
        string SentryDsn { get; }
        string ReleaseType { get; }
        string ComponentKey { get; }
        string ComponentToken { get; }
    }
}

namespace Plugin.Sdk.Extensions
{
    public static class OperationServiceExtensions
    {
        public static void AddNotificationMessage(this IOperationService operationService, string message,
            TimeSpan duration) => operationService.AddNotificationMessage(message, string.Empty, duration);

        public static void AddErrorMessage(this IOperationService operationService, string message,
            TimeSpan duration) => operationService.AddErrorMessage(message, string.Empty, duration);
    }
}
