/*
 * Builds the sale request for the fiscal module from an iikoFront order: company and device
 * options from the current settings file, the waiter's name, and one sale item per order line,
 * with its package code looked up in the catalogue. The order can be fetched again from the host
 * first, and is then handed back through the ref parameter.
 */
using System.Linq;
using Autofac;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using UniversalCommunicatorClientLibrary.Models;

namespace Plugin.App.Services
{
    public class OrderConverter : IOrderConverter
    {
        /// <summary>
        /// The three dependencies are resolved once, here, while the settings file itself is read
        /// again on every call through Current.
        /// </summary>
        public OrderConverter(ILifetimeScope lifetimeScope)
        {
            _operationService = lifetimeScope.Resolve<IOperationService>();
            _nomenclatureService = lifetimeScope.Resolve<INomenclatureService>();
            _configurationService = lifetimeScope.Resolve<UniversalCommunicatorPluginConfigurationService>();
        }

        public SaleRequest GetSaleRequest(ref IOrder order, bool reloadOrder)
        {
            // Fetches the order again by id and replaces the caller's reference with the host's
            // instance, so the lines and waiter used below are the host's current ones.
            if (reloadOrder)
            {
                order = _operationService.GetOrderById(order.Id);
            }

            // Read once per request; Current is null when the settings file can't be parsed, and
            // then the property reads below throw.
            var settings = _configurationService.Current;
            // One batch lookup for the product ids of all lines. The catalogue may answer null
            // while it isn't loaded, which the ?. below turns into a null PackageCode on every
            // line.
            var products = _nomenclatureService.GetProduct(order.Items.Select(item => item.Product.Id).ToList());

            // Example: a line of 2 × Pizza at 9.5 whose product id is in the catalogue with code
            // 04870001 becomes one SaleItem (Pizza, 9.5, 2, 04870001); a product missing from the
            // catalogue gets a null PackageCode. Price and Amount are copied as they are, with no
            // total, StaffName is null when the order has no waiter, and ReceivedCard and
            // ReceivedCash stay at zero.
            return new SaleRequest
            {
                CompanyName = settings.CompanyName,
                CompanyInn = settings.CompanyInn,
                CompanyAddress = settings.CompanyAddress,
                ExtraInfo = settings.ExtraInfo,
                UsePinPad = settings.UsePinPad,
                PinPadType = settings.PinPadType,
                PrinterSize = settings.PrinterSize,
                StaffName = order.Waiter?.Name,
                SaleParams = new SaleParams
                {
                    Items = order.Items.Select(item => new SaleItem
                    {
                        Name = item.Product.Name,
                        Price = item.Price,
                        Amount = item.Amount,
                        PackageCode = products?.FirstOrDefault(product => product.Id == item.Product.Id)?.PackageCode
                    }).ToList()
                }
            };
        }

        private readonly IOperationService _operationService;
        private readonly INomenclatureService _nomenclatureService;
        private readonly UniversalCommunicatorPluginConfigurationService _configurationService;
    }
}
