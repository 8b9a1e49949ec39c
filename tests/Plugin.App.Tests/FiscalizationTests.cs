/*
 * Tests that drive the fiscal service through the container over the in-memory host. They cover
 * keeping fiscal info and writing it into orders, the printed fiscal block and feedback QR,
 * refunds against the shift state of the client stub, opening and closing the shift, and how
 * OrderConverter fills a sale request. Each test builds its own Front, so the container, its
 * singletons and the configs folder are fresh, and the messages the host records are checked in
 * exact order.
 */
using Clients.Bellissimo.Models;
using Newtonsoft.Json;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Xunit;

namespace Plugin.App.Tests
{
    public class FiscalizationTests
    {
        /// <summary>
        /// Fixed receipt data shared by the tests; the printing test expects the yyyyMMddHHmmss
        /// DateTime to be printed as dd.MM.yyyy HH:mm:ss.
        /// </summary>
        private static readonly SaleResponseInfo Info = new SaleResponseInfo
        {
            TerminalId = "FM-0017", ReceiptSeq = "42", FiscalSign = "7301", DateTime = "20260305140709", QrCodeURL = "https://qr.example/7301"
        };

        /// <summary>
        /// Wraps Info as compact JSON for one order, in the shape AddFiscalInfo takes; the key
        /// comes from SendExternalData itself.
        /// </summary>
        private static SendExternalData Fiscalised(IOrder order) =>
            new SendExternalData { Order = order.Id, ExternalData = Info.StringToJson(Formatting.None) };

        [Fact]
        public void FiscalInfo_IsKept_ThenWrittenIntoTheOrderUnlessDeleted()
        {
            using var front = new Front();
            var order = new Order();
            var deleted = new Order { Status = OrderStatus.Deleted };
            front.Host.Orders.AddRange(new[] { order, deleted });
            var fiscalization = front.Resolve<IFiscalizationService>();

            // Both orders get fiscal info, and the deleted one's info is expected to be readable
            // from the service straight away.
            fiscalization.AddFiscalInfo(Fiscalised(order));
            fiscalization.AddFiscalInfo(Fiscalised(deleted));
            Assert.Equal(Info.FiscalSign, fiscalization.GetFiscalInfo(deleted.Id).FiscalSign);

            // The test then waits up to Front.Timeout for the deleted order's info to disappear
            // and expects nothing written into that order, while the live order gets the JSON
            // under ExternalDataUCKey and still answers GetFiscalInfo.
            Assert.True(SpinWait.SpinUntil(() => fiscalization.GetFiscalInfo(deleted.Id) == null, Front.Timeout));
            Assert.Empty(deleted.ExternalData);
            Assert.Equal(Info.FiscalSign, order.ExternalData[GeneralConstantsService.ExternalDataUCKey].JsonToObject<SaleResponseInfo>().FiscalSign);
            Assert.Equal(Info.ReceiptSeq, fiscalization.GetFiscalInfo(order.Id).ReceiptSeq);
        }

        [Fact]
        public void Printing_FiscalBlockAndFeedbackQr()
        {
            using var front = new Front();
            var fiscalization = front.Resolve<IFiscalizationService>();

            // Expected: five pair elements whose right sides are the cash number, the terminal,
            // the receipt number prefixed with №, the fiscal sign and the reformatted time,
            // followed by a qrcode element holding the receipt's QR link.
            var block = fiscalization.GetFiscalData(Info, "3.1").Markup;
            Assert.Equal(new[] { "3.1", "FM-0017", "№ 42", "7301", "05.03.2026 14:07:09" }, block.Elements("pair").Select(pair => pair.Attribute("right").Value));
            Assert.Equal(Info.QrCodeURL, block.Element("qrcode").Value);
            // Only the ending of the feedback QR is checked: the order id, then the organization
            // id, appended as a query string.
            Assert.EndsWith("?orderId=17&organizationId=org-5", fiscalization.GetFeedbackQR("17", "org-5").Markup.Element("qrcode").Value);
        }

        [Fact]
        public void Refund_NeedsFiscalInfoAndAnOpenShift()
        {
            using var front = new Front();
            IOrder order = new Order();
            front.Host.Orders.Add((Order)order);
            var fiscalization = front.Resolve<IFiscalizationService>();

            // With no fiscal info kept for the order, the refund answers true and shows no
            // message, even though the shift is closed.
            Assert.True(fiscalization.TryRefundOrder(ref order));
            Assert.Empty(front.Host.Messages);

            fiscalization.AddFiscalInfo(Fiscalised(order));
            // With fiscal info but a closed shift, the stub's Refund answers false and an error
            // message is shown; once the shift is open, the same refund succeeds. The expected
            // messages follow that order: the refund error, the shift notice, the refund notice.
            Assert.False(fiscalization.TryRefundOrder(ref order));
            fiscalization.OpenFiscalSession();
            Assert.True(fiscalization.TryRefundOrder(ref order));
            Assert.Equal(new[] { "Error: Не удалось выполнить возврат, проверьте доступность ФР", "Смена успешно открыта", "Возврат успешно выполнен" }, front.Host.Messages);
        }

        [Fact]
        public void FiscalShift_OpensAndCloses_ClosingAClosedOneFails()
        {
            using var front = new Front();
            var fiscalization = front.Resolve<IFiscalizationService>();

            // The stub refuses to close a shift that is already closed, so the second close is
            // false and an error follows the two success notices.
            Assert.True(fiscalization.OpenFiscalSession());
            Assert.True(fiscalization.CloseFiscalSession());
            Assert.False(fiscalization.CloseFiscalSession());
            Assert.Equal(new[] { "Смена успешно открыта", "Смена успешно закрыта", "Error: Произошел сбой при закрытии смены" }, front.Host.Messages);
        }

        [Fact]
        public void OrderConverter_TakesSettingsWaiterAndPackageCodes()
        {
            // Only CompanyInn and UsePinPad are set in the settings file, so the other settings
            // fields stay at their defaults.
            var product = new ProductDto { Id = Guid.NewGuid(), PackageCode = "04870001" };
            using var front = new Front(product);
            front.Write(nameof(UniversalCommunicatorPluginConfigurationService) + ".json", new UniversalCommunicatorSettings { CompanyInn = "770123", UsePinPad = true });
            // Front doesn't create the plug-in class, so the catalogue is started by hand, and the
            // test waits until the product can be found before converting.
            front.Resolve<INomenclatureService>().Start();
            var item = new OrderProductItem { Product = new Product { Id = product.Id, Name = "Pizza" }, Price = 9.5m, Amount = 2 };
            var order = new Order { Waiter = new User { Name = "Anna" }, Items = new[] { item } };
            front.Host.Orders.Add(order);
            // This copy shares only the id; with reloadOrder true, the converter swaps it for the
            // host's own order, which carries the waiter and the lines.
            IOrder copy = new Order { Id = order.Id };
            Assert.True(SpinWait.SpinUntil(() => front.Resolve<INomenclatureService>().GetProduct(product.Id) != null, Front.Timeout));

            var request = front.Resolve<IOrderConverter>().GetSaleRequest(ref copy, true);

            Assert.Same(order, copy);
            // Expected: the settings fields and waiter name copied through, and one sale item with
            // the line's name, price 9.5, amount 2 and the catalogue's package code.
            Assert.Equal(("770123", true, "Anna"), (request.CompanyInn, request.UsePinPad, request.StaffName));
            var sold = Assert.Single(request.SaleParams.Items);
            Assert.Equal(("Pizza", 9.5m, 2m, "04870001"), (sold.Name, sold.Price, sold.Amount, sold.PackageCode));
        }
    }
}
