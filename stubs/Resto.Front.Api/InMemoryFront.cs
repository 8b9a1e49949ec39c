// Stand-in for iikoFront itself: a plain in-memory host (orders with their external data, edit sessions,
// sign-in by PIN, the cashier's messages on the console and in a list, a configs folder), and the licence
// stand-in, which refuses every module.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;

namespace Resto.Front.Api
{
    public static class Licensing
    {
        public static bool IsModuleLicensed(int moduleId) => false;
    }

    public class InMemoryFront : IOperationService, IPluginIntegrationService
    {
        private readonly string _configsDirectory;

        public InMemoryFront(string configsDirectory) => _configsDirectory = configsDirectory;

        public List<Order> Orders { get; } = new List<Order>();

        public List<string> Messages { get; } = new List<string>();

        public IOrder GetOrderById(Guid orderId) => Orders.FirstOrDefault(order => order.Id == orderId);

        public string TryGetOrderExternalDataByKey(IOrder order, string key) =>
            ((Order)order).ExternalData.TryGetValue(key, out var value) ? value : null;

        public IEditSession CreateEditSession() => new EditSession();

        public ICredentials AuthenticateByPin(string pin) => new Credentials();

        /// <summary>
        /// Here the duration is ignored, and the message only goes to the console and the Messages
        /// list; iikoFront shows it on the cashier's screen for that long.
        /// </summary>
        public void AddNotificationMessage(string message, string source, TimeSpan duration) => Show(message, source);

        public void AddErrorMessage(string message, string source, TimeSpan duration) => Show("Error: " + message, source);

        public string GetConfigsDirectoryPath() => _configsDirectory;

        private void Show(string message, string source)
        {
            Console.WriteLine($"[{source}] {message}");
            Messages.Add(message);
        }

        private class EditSession : IEditSession
        {
            private readonly List<Action> _changes = new List<Action>();

            public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order) =>
                _changes.Add(() => ((Order)order).ExternalData[key] = value);

            public void SubmitChanges(ICredentials credentials) => _changes.ForEach(change => change());
        }

        private class Credentials : ICredentials
        {
        }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public IUser Waiter { get; set; }
        public IReadOnlyList<IOrderProductItem> Items { get; set; } = new List<IOrderProductItem>();
        public Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();
    }

    public class User : IUser
    {
        public string Name { get; set; }
    }

    public class Product : IProduct
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class OrderProductItem : IOrderProductItem
    {
        public IProduct Product { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; }
    }
}
