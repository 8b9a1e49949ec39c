// Stand-in for Resto.Front.Api, iikoFront's plug-in API (the host; not served on NuGet):
// only the types and members that the plug-in calls.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;

        public int ModuleId { get; }
    }

    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }

        public static IPluginIntegrationService Integration { get; set; }
    }

    public interface IOperationService
    {
        IOrder GetOrderById(Guid orderId);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        IEditSession CreateEditSession();
        ICredentials AuthenticateByPin(string pin);
        void AddNotificationMessage(string message, string source, TimeSpan duration);
        void AddErrorMessage(string message, string source, TimeSpan duration);
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
    }
}

namespace Resto.Front.Api.Editors
{
    public interface IEditSession
    {
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order);
        void SubmitChanges(ICredentials credentials);
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.Print
{
    public class Document
    {
        public XElement Markup { get; set; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Closed,
        Deleted
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        IUser Waiter { get; }
        IReadOnlyList<IOrderProductItem> Items { get; }
    }

    public interface IUser
    {
        string Name { get; }
    }

    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IOrderProductItem
    {
        IProduct Product { get; }
        decimal Price { get; }
        decimal Amount { get; }
    }
}
